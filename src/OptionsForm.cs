using System;
using System.Windows.Forms;
using BriroLin.BITS.Properties;

namespace BriroLin.BITS
{
    /// <summary>
    /// Tools > Options: the default download folder, kept as a user setting. OK saves it, Cancel
    /// leaves it as it was.
    /// </summary>
    public class OptionsForm : Form
    {
        private Label lblDownloadFolder;
        private TextBox txtDownloadFolder;
        private Button btnBrowse;
        private Button btnOK;
        private Button btnCancel;

        public OptionsForm()
        {
            InitializeComponent();
            // Needs the text box that InitializeComponent creates.
            this.txtDownloadFolder.Text = Settings.Default.DownloadFolder;
        }

        private void InitializeComponent()
        {
            this.lblDownloadFolder = new Label();
            this.txtDownloadFolder = new TextBox();
            this.btnBrowse = new Button();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            //
            // lblDownloadFolder
            //
            this.lblDownloadFolder.AutoSize = true;
            this.lblDownloadFolder.Location = new System.Drawing.Point(12, 15);
            this.lblDownloadFolder.Name = "lblDownloadFolder";
            this.lblDownloadFolder.TabIndex = 0;
            this.lblDownloadFolder.Text = "Default download folder:";
            //
            // txtDownloadFolder
            //
            this.txtDownloadFolder.Location = new System.Drawing.Point(15, 34);
            this.txtDownloadFolder.Name = "txtDownloadFolder";
            this.txtDownloadFolder.Size = new System.Drawing.Size(300, 20);
            this.txtDownloadFolder.TabIndex = 1;
            //
            // btnBrowse
            //
            this.btnBrowse.Location = new System.Drawing.Point(321, 32);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(75, 23);
            this.btnBrowse.TabIndex = 2;
            this.btnBrowse.Text = "&Browse...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            //
            // btnOK
            //
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(240, 70);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            //
            // btnCancel
            //
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(321, 70);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            //
            // OptionsForm
            //
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(408, 105);
            this.Controls.Add(this.lblDownloadFolder);
            this.Controls.Add(this.txtDownloadFolder);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OptionsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Options";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dlgFolder = new FolderBrowserDialog())
            {
                // Opens at the typed folder; cancelling the browse keeps the text as it was.
                dlgFolder.SelectedPath = this.txtDownloadFolder.Text;
                if (dlgFolder.ShowDialog() == DialogResult.OK)
                {
                    this.txtDownloadFolder.Text = dlgFolder.SelectedPath;
                }
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Only OK writes and saves the setting; Cancel has no handler, so edits made here are
            // dropped.
            Settings.Default.DownloadFolder = this.txtDownloadFolder.Text;
            Settings.Default.Save();
        }
    }
}
