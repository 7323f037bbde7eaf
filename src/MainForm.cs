/*
 * Main window of a download manager that shows BITS jobs in a grid and lets the user suspend,
 * resume, cancel or add them. A one-second timer calls UpdateDisplay, which fetches every job from
 * a fresh Manager, completes transferred jobs, rebuilds the bitsJobs snapshot and the grid rows,
 * enables menu items by selection, and writes a status summary into the tray tooltip. bitsJobsOld
 * keeps the previous snapshot so IsNewJob can raise an "added" balloon for jobs that appear
 * between refreshes. Closing the window hides it to the tray unless WndProc has seen a session-end
 * query. The main menu, grid context menu and tray menu all route to the same mnu handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Msdn.Samples.BITS;
using BriroLin.BITS.Properties;

namespace BriroLin.BITS
{
    public class MainForm : Form
    {
        #region class variables and constructor
        //define a WM_QUERYENDSESSION constant to handle when the user logs off, or shuts down
        const int WM_QUERYENDSESSION = 0x11;
        //WM_ENDSESSION follows it and tells whether the session really ends
        const int WM_ENDSESSION = 0x16;

        /// <summary>
        /// Owns the grid context menu, tray menu, timer and tray icon, so disposing it in Dispose
        /// releases them together.
        /// </summary>
        private IContainer components;
        private MenuStrip mnuMain;
        private ToolStripMenuItem mnuHelp;
        private ToolStripMenuItem mnuHelpAbout;
        private DataGridView dgvJobs;
        private Timer tmrGridRefresh;
        private ContextMenuStrip cmsGrid;
        private ToolStripMenuItem cmsDownloadsSuspend;
        private ToolStripMenuItem cmsDownloadsResume;
        private ToolStripMenuItem cmsDownloadsCancel;
        private ToolStripSeparator cmsDownloadsBreak1;
        private ToolStripMenuItem cmsDownloadsSuspendAll;
        private ToolStripMenuItem cmsDownloadsResumeAll;
        private ToolStripMenuItem cmsDownloadsCancelAll;
        private ToolStripMenuItem mnuDownloads;
        private ToolStripMenuItem mnuDownloadsSuspend;
        private ToolStripMenuItem mnuDownloadsResume;
        private ToolStripMenuItem mnuDownloadsCancel;
        private ToolStripSeparator mnuDownloadsBreak1;
        private ToolStripMenuItem mnuDownloadsSuspendAll;
        private ToolStripMenuItem mnuDownloadsResumeAll;
        private ToolStripMenuItem mnuDownloadsCancelAll;
        private ToolStripSeparator mnuDownloadsBreak2;
        private Button btnAddDownload;
        private TextBox txtURL;
        private Label lblURL;
        private DataGridViewTextBoxColumn colDownloadGuid;
        private DataGridViewTextBoxColumn colStatus;
        private DataGridViewProgressColumn colProgress;
        private DataGridViewTextBoxColumn colSource;
        private DataGridViewTextBoxColumn colDestination;
        /// <summary>
        /// Rebuilt on each UpdateDisplay with one entry per job, in the order the manager returned
        /// them; the grid rows are filled from it in the same order.
        /// </summary>
        private BITSJob[] bitsJobs;
        /// <summary>
        /// Copy of the snapshot from the last successful refresh. It stays null until the first
        /// one, and IsNewJob treats null as "nothing is new", so jobs already present at start-up
        /// raise no balloon.
        /// </summary>
        private BITSJob[] bitsJobsOld;
        private ToolStripMenuItem mnuDownloadsAutoRefresh;
        private NotifyIcon icoTray;
        private ContextMenuStrip cmsTray;
        private ToolStripMenuItem cmsTraySuspendAll;
        private ToolStripMenuItem cmsTrayResumeAll;
        private ToolStripMenuItem cmsTrayCancelAll;
        private ToolStripSeparator cmsTrayBreak1;
        private ToolStripMenuItem cmsTrayShow;
        private ToolStripSeparator cmsTrayBreak2;
        private ToolStripMenuItem cmsTrayExit;
        private ToolStripMenuItem mnuTools;
        private ToolStripMenuItem mnuToolsOptions;
        private ToolStripMenuItem cmsTrayOptions;
        private ToolStripSeparator cmsTrayBreak3;
        /// <summary>
        /// Set while the system asks to end the session; OnClosing then lets the form close.
        /// </summary>
        private bool endSessionPending;

        /// <summary>
        /// InitializeComponent enables the refresh timer itself, so no separate start call is
        /// needed; MainForm_Load does the first refresh without waiting for a tick.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
        }
        #endregion
        
        #region class methods and functions
        /// <summary>
        /// The components container is released only on an explicit Dispose, not from the finalizer
        /// path where disposing is false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every control and wires each Click handler. The grid gets a hidden GUID column
        /// that GetSelectedDownloadGuid reads back by name, and a one-second timer that starts
        /// enabled to match the checked Auto Refresh item. AcceptButton makes Enter in the URL box
        /// act as Add Download. Layout is suspended while properties are set and resumed at the
        /// end.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            System.ComponentModel.ComponentResourceManager resources =
                                          new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.mnuMain = new MenuStrip();
            this.mnuDownloads = new ToolStripMenuItem();
            this.mnuDownloadsSuspend = new ToolStripMenuItem();
            this.mnuDownloadsResume = new ToolStripMenuItem();
            this.mnuDownloadsCancel = new ToolStripMenuItem();
            this.mnuDownloadsBreak1 = new ToolStripSeparator();
            this.mnuDownloadsSuspendAll = new ToolStripMenuItem();
            this.mnuDownloadsResumeAll = new ToolStripMenuItem();
            this.mnuDownloadsCancelAll = new ToolStripMenuItem();
            this.mnuDownloadsBreak2 = new ToolStripSeparator();
            this.mnuDownloadsAutoRefresh = new ToolStripMenuItem();
            this.mnuTools = new ToolStripMenuItem();
            this.mnuToolsOptions = new ToolStripMenuItem();
            this.mnuHelp = new ToolStripMenuItem();
            this.mnuHelpAbout = new ToolStripMenuItem();
            this.dgvJobs = new DataGridView();
            this.colDownloadGuid = new DataGridViewTextBoxColumn();
            this.colStatus = new DataGridViewTextBoxColumn();
            this.colProgress = new DataGridViewProgressColumn();
            this.colSource = new DataGridViewTextBoxColumn();
            this.colDestination = new DataGridViewTextBoxColumn();
            this.cmsGrid = new ContextMenuStrip(components);
            this.cmsDownloadsSuspend = new ToolStripMenuItem();
            this.cmsDownloadsResume = new ToolStripMenuItem();
            this.cmsDownloadsCancel = new ToolStripMenuItem();
            this.cmsDownloadsBreak1 = new ToolStripSeparator();
            this.cmsDownloadsSuspendAll = new ToolStripMenuItem();
            this.cmsDownloadsResumeAll = new ToolStripMenuItem();
            this.cmsDownloadsCancelAll = new ToolStripMenuItem();
            this.tmrGridRefresh = new Timer(this.components);
            this.txtURL = new TextBox();
            this.lblURL = new Label();
            this.icoTray = new System.Windows.Forms.NotifyIcon(this.components);
            this.cmsTray = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.cmsTrayShow = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsTrayBreak1 = new System.Windows.Forms.ToolStripSeparator();
            this.cmsTraySuspendAll = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsTrayResumeAll = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsTrayCancelAll = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsTrayBreak2 = new System.Windows.Forms.ToolStripSeparator();
            this.cmsTrayOptions = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsTrayBreak3 = new System.Windows.Forms.ToolStripSeparator();
            this.cmsTrayExit = new System.Windows.Forms.ToolStripMenuItem();
            this.btnAddDownload = new Button();
            this.mnuMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvJobs)).BeginInit();
            this.cmsGrid.SuspendLayout();
            this.cmsTray.SuspendLayout();
            this.SuspendLayout();
            //
            // mnuMain
            //
            this.mnuMain.Items.AddRange(new ToolStripItem[] { this.mnuDownloads, this.mnuTools, this.mnuHelp });
            this.mnuMain.Location = new System.Drawing.Point(0, 0);
            this.mnuMain.Name = "mnuMain";
            this.mnuMain.Size = new System.Drawing.Size(792, 24);
            this.mnuMain.TabIndex = 0;
            this.mnuMain.Text = "menuStrip1";
            //
            // mnuDownloads
            //
            this.mnuDownloads.DropDownItems.AddRange(new ToolStripItem[] {
                                                                                this.mnuDownloadsSuspend,
                                                                                this.mnuDownloadsResume,
                                                                                this.mnuDownloadsCancel,
                                                                                this.mnuDownloadsBreak1,
                                                                                this.mnuDownloadsSuspendAll,
                                                                                this.mnuDownloadsResumeAll,
                                                                                this.mnuDownloadsCancelAll,
                                                                                this.mnuDownloadsBreak2,
                                                                                this.mnuDownloadsAutoRefresh});
            this.mnuDownloads.Name = "mnuDownloads";
            this.mnuDownloads.Size = new System.Drawing.Size(71, 20);
            this.mnuDownloads.Text = "&Downloads";
            //
            // mnuDownloadsSuspend
            //
            this.mnuDownloadsSuspend.Image = global::BriroLin.BITS.Properties.Resources.icoPause;
            this.mnuDownloadsSuspend.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            this.mnuDownloadsSuspend.Name = "mnuDownloadsSuspend";
            this.mnuDownloadsSuspend.Size = new System.Drawing.Size(195, 22);
            this.mnuDownloadsSuspend.Text = "&Suspend Download";
            this.mnuDownloadsSuspend.Click += new System.EventHandler(this.mnuDownloadsSuspend_Click);
            //
            // mnuDownloadsResume
            //
            this.mnuDownloadsResume.Image = global::BriroLin.BITS.Properties.Resources.icoPlay;
            this.mnuDownloadsResume.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            this.mnuDownloadsResume.Name = "mnuDownloadsResume";
            this.mnuDownloadsResume.Size = new System.Drawing.Size(195, 22);
            this.mnuDownloadsResume.Text = "&Resume Download";
            this.mnuDownloadsResume.Click += new System.EventHandler(this.mnuDownloadsResume_Click);
            //
            // mnuDownloadsCancel
            //
            this.mnuDownloadsCancel.Image = global::BriroLin.BITS.Properties.Resources.icoStop;
            this.mnuDownloadsCancel.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            this.mnuDownloadsCancel.Name = "mnuDownloadsCancel";
            this.mnuDownloadsCancel.Size = new System.Drawing.Size(195, 22);
            this.mnuDownloadsCancel.Text = "&Cancel Download";
            this.mnuDownloadsCancel.Click += new System.EventHandler(this.mnuDownloadsCancel_Click);
            //
            // mnuDownloadsBreak1
            //
            this.mnuDownloadsBreak1.Name = "mnuDownloadsBreak1";
            this.mnuDownloadsBreak1.Size = new System.Drawing.Size(192, 6);
            //
            // mnuDownloadsSuspendAll
            //
            this.mnuDownloadsSuspendAll.Name = "mnuDownloadsSuspendAll";
            this.mnuDownloadsSuspendAll.Size = new System.Drawing.Size(195, 22);
            this.mnuDownloadsSuspendAll.Text = "S&uspend All Downloads";
            this.mnuDownloadsSuspendAll.Click += new System.EventHandler(this.mnuDownloadsSuspendAll_Click);
            //
            // mnuDownloadsResumeAll
            //
            this.mnuDownloadsResumeAll.Name = "mnuDownloadsResumeAll";
            this.mnuDownloadsResumeAll.Size = new System.Drawing.Size(195, 22);
            this.mnuDownloadsResumeAll.Text = "R&esume All Downloads";
            this.mnuDownloadsResumeAll.Click += new System.EventHandler(this.mnuDownloadsResumeAll_Click);
            //
            // mnuDownloadsCancelAll
            //
            this.mnuDownloadsCancelAll.Name = "mnuDownloadsCancelAll";
            this.mnuDownloadsCancelAll.Size = new System.Drawing.Size(195, 22);
            this.mnuDownloadsCancelAll.Text = "C&ancel All Downloads";
            this.mnuDownloadsCancelAll.Click += new System.EventHandler(this.mnuDownloadsCancelAll_Click);
            //
            // mnuDownloadsBreak2
            //
            this.mnuDownloadsBreak2.Name = "mnuDownloadsBreak2";
            this.mnuDownloadsBreak2.Size = new System.Drawing.Size(192, 6);
            //
            // mnuDownloadsAutoRefresh
            //
            this.mnuDownloadsAutoRefresh.Checked = true;
            this.mnuDownloadsAutoRefresh.CheckOnClick = true;
            this.mnuDownloadsAutoRefresh.CheckState = System.Windows.Forms.CheckState.Checked;
            this.mnuDownloadsAutoRefresh.Name = "mnuDownloadsAutoRefresh";
            this.mnuDownloadsAutoRefresh.Size = new System.Drawing.Size(195, 22);
            this.mnuDownloadsAutoRefresh.Text = "&Auto Refresh";
            this.mnuDownloadsAutoRefresh.Click += new System.EventHandler(this.mnuDownloadsAutoRefresh_Click);
            //
            // mnuTools
            //
            this.mnuTools.DropDownItems.AddRange(new ToolStripItem[] { this.mnuToolsOptions });
            this.mnuTools.Name = "mnuTools";
            this.mnuTools.Size = new System.Drawing.Size(44, 20);
            this.mnuTools.Text = "&Tools";
            //
            // mnuToolsOptions
            //
            this.mnuToolsOptions.Name = "mnuToolsOptions";
            this.mnuToolsOptions.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.mnuToolsOptions.Size = new System.Drawing.Size(162, 22);
            this.mnuToolsOptions.Text = "&Options";
            this.mnuToolsOptions.Click += new System.EventHandler(this.mnuToolsOptions_Click);
            //
            // mnuHelp
            //
            this.mnuHelp.DropDownItems.AddRange(new ToolStripItem[] { this.mnuHelpAbout });
            this.mnuHelp.Name = "mnuHelp";
            this.mnuHelp.Size = new System.Drawing.Size(40, 20);
            this.mnuHelp.Text = "&Help";
            //
            // mnuHelpAbout
            //
            this.mnuHelpAbout.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.mnuHelpAbout.Name = "mnuHelpAbout";
            this.mnuHelpAbout.Size = new System.Drawing.Size(234, 22);
            this.mnuHelpAbout.Text = "&About BITS Download Manager";
            this.mnuHelpAbout.Click += new System.EventHandler(this.mnuHelpAbout_Click);
            //   
            // dgvJobs
            //
            this.dgvJobs.AllowUserToAddRows = false;
            this.dgvJobs.AllowUserToDeleteRows = false;
            this.dgvJobs.AllowUserToResizeRows = false;
            this.dgvJobs.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvJobs.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvJobs.Columns.AddRange(new DataGridViewColumn[] {
                    this.colDownloadGuid,
                    this.colStatus,
                    this.colProgress,
                    this.colSource,
                    this.colDestination});
            this.dgvJobs.ContextMenuStrip = this.cmsGrid;
            this.dgvJobs.Location = new System.Drawing.Point(0, 27);
            this.dgvJobs.MultiSelect = false;
            this.dgvJobs.Name = "dgvJobs";
            this.dgvJobs.ReadOnly = true;
            this.dgvJobs.RowHeadersVisible = false;
            this.dgvJobs.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvJobs.Size = new System.Drawing.Size(792, 487);
            this.dgvJobs.TabIndex = 1;
            //
            // colDownloadGuid
            //
            this.colDownloadGuid.HeaderText = "DownloadGuid";
            this.colDownloadGuid.Name = "colDownloadGuid";
            this.colDownloadGuid.ReadOnly = true;
            this.colDownloadGuid.Visible = false;
            //
            // colStatus
            //
            this.colStatus.HeaderText = "Status";
            this.colStatus.Name = "colStatus";
            this.colStatus.ReadOnly = true;
            //
            // colProgress
            //
            this.colProgress.HeaderText = "Progress";
            this.colProgress.Name = "colProgress";
            this.colProgress.ReadOnly = true;
            this.colProgress.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colProgress.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.colProgress.Width = 60;
            //
            // colSource
            //
            this.colSource.HeaderText = "Source URL";
            this.colSource.Name = "colSource";
            this.colSource.ReadOnly = true;
            this.colSource.Width = 300;
            //
            // colDestination
            //
            this.colDestination.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colDestination.HeaderText = "Destination";
            this.colDestination.Name = "colDestination";
            this.colDestination.ReadOnly = true;
            //
            // cmsGrid
            //
            this.cmsGrid.Items.AddRange(new ToolStripItem[] {  this.cmsDownloadsSuspend,
                                                                 this.cmsDownloadsResume,
                                                                 this.cmsDownloadsCancel,
                                                                 this.cmsDownloadsBreak1,
                                                                 this.cmsDownloadsSuspendAll,
                                                                 this.cmsDownloadsResumeAll,
                                                                 this.cmsDownloadsCancelAll });
            this.cmsGrid.Name = "cmsGrid";
            this.cmsGrid.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.cmsGrid.Size = new System.Drawing.Size(196, 142);
            //
            // cmsDownloadsSuspend
            //
            this.cmsDownloadsSuspend.Image = global::BriroLin.BITS.Properties.Resources.icoPause;
            this.cmsDownloadsSuspend.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            this.cmsDownloadsSuspend.Name = "cmsDownloadsSuspend";
            this.cmsDownloadsSuspend.Size = new System.Drawing.Size(195, 22);
            this.cmsDownloadsSuspend.Text = "&Suspend Download";
            this.cmsDownloadsSuspend.Click += new System.EventHandler(this.cmsDownloadsSuspend_Click);
            //  
            // cmsDownloadsResume
            //
            this.cmsDownloadsResume.Image = global::BriroLin.BITS.Properties.Resources.icoPlay;
            this.cmsDownloadsResume.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            this.cmsDownloadsResume.Name = "cmsDownloadsResume";
            this.cmsDownloadsResume.Size = new System.Drawing.Size(195, 22);
            this.cmsDownloadsResume.Text = "&Resume Download";
            this.cmsDownloadsResume.Click += new System.EventHandler(this.cmsDownloadsResume_Click);
            // 
            // cmsDownloadsCancel
            //
            this.cmsDownloadsCancel.Image = global::BriroLin.BITS.Properties.Resources.icoStop;
            this.cmsDownloadsCancel.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            this.cmsDownloadsCancel.Name = "cmsDownloadsCancel";
            this.cmsDownloadsCancel.Size = new System.Drawing.Size(195, 22);
            this.cmsDownloadsCancel.Text = "&Cancel Download";
            this.cmsDownloadsCancel.Click += new System.EventHandler(this.cmsDownloadsCancel_Click);
            //   
            // cmsDownloadsBreak1
            //
            this.cmsDownloadsBreak1.Name = "cmsDownloadsBreak1";
            this.cmsDownloadsBreak1.Size = new System.Drawing.Size(192, 6);
            //   
            // cmsDownloadsSuspendAll
            //
            this.cmsDownloadsSuspendAll.Name = "cmsDownloadsSuspendAll";
            this.cmsDownloadsSuspendAll.Size = new System.Drawing.Size(195, 22);
            this.cmsDownloadsSuspendAll.Text = "S&uspend All Downloads";
            this.cmsDownloadsSuspendAll.Click += new System.EventHandler(this.cmsDownloadsSuspendAll_Click);
            //   
            // cmsDownloadsResumeAll
            //
            this.cmsDownloadsResumeAll.Name = "cmsDownloadsResumeAll";
            this.cmsDownloadsResumeAll.Size = new System.Drawing.Size(195, 22);
            this.cmsDownloadsResumeAll.Text = "R&esume All Downloads";
            this.cmsDownloadsResumeAll.Click += new System.EventHandler(this.cmsDownloadsResumeAll_Click);
            //   
            // cmsDownloadsCancelAll
            //
            this.cmsDownloadsCancelAll.Name = "cmsDownloadsCancelAll";
            this.cmsDownloadsCancelAll.Size = new System.Drawing.Size(195, 22);
            this.cmsDownloadsCancelAll.Text = "C&ancel All Downloads";
            this.cmsDownloadsCancelAll.Click += new System.EventHandler(this.cmsDownloadsCancelAll_Click);
            //
            // tmrGridRefresh
            //
            this.tmrGridRefresh.Enabled = true;
            this.tmrGridRefresh.Interval = 1000;
            this.tmrGridRefresh.Tick += new System.EventHandler(this.tmrGridRefresh_Tick);
            //
            // txtURL
            //
            this.txtURL.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtURL.Location = new System.Drawing.Point(36, 525);
            this.txtURL.Name = "txtURL";
            this.txtURL.Size = new System.Drawing.Size(607, 20);
            this.txtURL.TabIndex = 3;
            this.txtURL.Text = "http://";
            //
            //lblURL
            //
            this.lblURL.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblURL.AutoSize = true;
            this.lblURL.Location = new System.Drawing.Point(3, 528);
            this.lblURL.Name = "lblURL";
            this.lblURL.Size = new System.Drawing.Size(32, 13);
            this.lblURL.TabIndex = 4;
            this.lblURL.Text = "URL:";
            // 
            // icoTray
            //
            this.icoTray.ContextMenuStrip = this.cmsTray;
            this.icoTray.Icon = ((System.Drawing.Icon)(resources.GetObject("icoTray.Icon")));
            this.icoTray.Text = "BITS Download Manager";
            this.icoTray.Visible = true;
            this.icoTray.BalloonTipClicked += new System.EventHandler(this.icoTray_BalloonTipClicked);
            this.icoTray.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.icoTray_MouseDoubleClick);
            // 
            // cmsTray
            //
            this.cmsTray.Items.AddRange(new ToolStripItem[] {
                                                                this.cmsTrayShow,
                                                                this.cmsTrayBreak1,
                                                                this.cmsTraySuspendAll,
                                                                this.cmsTrayResumeAll,
                                                                this.cmsTrayCancelAll,
                                                                this.cmsTrayBreak2,
                                                                this.cmsTrayOptions,
                                                                this.cmsTrayBreak3,
                                                                this.cmsTrayExit});
            this.cmsTray.Name = "cmsTray";
            this.cmsTray.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.cmsTray.Size = new System.Drawing.Size(256, 154);
            // 
            // cmsTrayShow
            //
            this.cmsTrayShow.Font = new System.Drawing.Font("Tahoma", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold))));
            this.cmsTrayShow.Name = "cmsTrayShow";
            this.cmsTrayShow.Size = new System.Drawing.Size(255, 22);
            this.cmsTrayShow.Text = "&Show BITS Download Manager";
            this.cmsTrayShow.Click += new System.EventHandler(this.cmsTrayShow_Click);
            // 
            // cmsTrayBreak1
            //
            this.cmsTrayBreak1.Name = "cmsTrayBreak1";
            this.cmsTrayBreak1.Size = new System.Drawing.Size(252, 6);
            // 
            // cmsTraySuspendAll
            //
            this.cmsTraySuspendAll.Name = "cmsTraySuspendAll";
            this.cmsTraySuspendAll.Size = new System.Drawing.Size(255, 22);
            this.cmsTraySuspendAll.Text = "S&uspend All Downloads";
            this.cmsTraySuspendAll.Click += new System.EventHandler(this.cmsTraySuspendAll_Click);
            // 
            // cmsTrayResumeAll
            //
            this.cmsTrayResumeAll.Name = "cmsTrayResumeAll";
            this.cmsTrayResumeAll.Size = new System.Drawing.Size(255, 22);
            this.cmsTrayResumeAll.Text = "R&esume All Downloads";
            this.cmsTrayResumeAll.Click += new System.EventHandler(this.cmsTrayResumeAll_Click);
            // 
            // cmsTrayCancelAll
            //
            this.cmsTrayCancelAll.Name = "cmsTrayCancelAll";
            this.cmsTrayCancelAll.Size = new System.Drawing.Size(255, 22);
            this.cmsTrayCancelAll.Text = "C&ancel All Downloads";
            this.cmsTrayCancelAll.Click += new System.EventHandler(this.cmsTrayCancelAll_Click);
            // 
            // cmsTrayBreak2
            //
            this.cmsTrayBreak2.Name = "cmsTrayBreak2";
            this.cmsTrayBreak2.Size = new System.Drawing.Size(252, 6);
            //   
            // cmsTrayOptions
            //
            this.cmsTrayOptions.Name = "cmsTrayOptions";
            this.cmsTrayOptions.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.cmsTrayOptions.Size = new System.Drawing.Size(255, 22);
            this.cmsTrayOptions.Text = "Options...";
            this.cmsTrayOptions.Click += new System.EventHandler(this.cmsTrayOptions_Click);
            //   
            // cmsTrayBreak3
            //
            this.cmsTrayBreak3.Name = "cmsTrayBreak3";
            this.cmsTrayBreak3.Size = new System.Drawing.Size(252, 6);
            //   
            // cmsTrayExit
            //
            this.cmsTrayExit.Name = "cmsTrayExit";
            this.cmsTrayExit.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.F4)));
            this.cmsTrayExit.Size = new System.Drawing.Size(255, 22);
            this.cmsTrayExit.Text = "E&xit";
            this.cmsTrayExit.Click += new System.EventHandler(this.cmsTrayExit_Click);
            //
            // btnAddDownload
            //
            this.btnAddDownload.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAddDownload.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnAddDownload.Location = new System.Drawing.Point(649, 523);
            this.btnAddDownload.Name = "btnAddDownload";
            this.btnAddDownload.Size = new System.Drawing.Size(131, 23);
            this.btnAddDownload.TabIndex = 2;
            this.btnAddDownload.Text = "&Add Download";
            this.btnAddDownload.UseVisualStyleBackColor = true;
            this.btnAddDownload.Click += new System.EventHandler(this.btnAddDownload_Click);
            //
            // MainForm
            //
            this.AcceptButton = btnAddDownload;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(792, 553);
            this.Controls.Add(this.txtURL);
            this.Controls.Add(this.dgvJobs);
            this.Controls.Add(this.lblURL);
            this.Controls.Add(this.mnuMain);
            this.Controls.Add(this.btnAddDownload);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.mnuMain;
            this.MinimumSize = new System.Drawing.Size(500, 300);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "BITS Download Manager";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.mnuMain.ResumeLayout(false);
            this.mnuMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvJobs)).EndInit();
            this.cmsGrid.ResumeLayout(false);
            this.cmsTray.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Every close request (title bar button, Alt+F4) is cancelled and the window hidden to the
        /// tray, except while a session end is pending. base.OnClosing runs last, so Closing
        /// subscribers see the Cancel value decided here.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (this.endSessionPending == true)
            {
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;
                MinimizeInTray();
            }
            base.OnClosing(e);
        }

       /// <summary>
       /// Only the window and its taskbar button disappear. The tray icon and the timer stay
       /// active, so refreshes and balloons continue while the form is hidden.
       /// </summary>
       private void MinimizeInTray()
        {
            // Hide our form from the taskbar.
            this.ShowInTaskbar = false;
            // Hide our form.
            this.Visible = false;
        }

        /// <summary>
        /// Undoes MinimizeInTray in reverse order. Activate brings the form to the front; the
        /// balloon-click and double-click handlers repeat the same three steps.
        /// </summary>
        private void cmsTrayShow_Click(object sender, EventArgs e)
        {
            // Restore form to visible state.
            this.Visible = true;
            // Show form on taskbar.
            this.ShowInTaskbar = true;
            // Activate form so it restores state.
            this.Activate();
        }

        /// <summary>
        /// The low four bits of a WM_SYSCOMMAND wParam are used by the system, so they are masked
        /// off before comparing with SC_MAXIMIZE. Every message, including the ones handled here,
        /// is still passed on to base.WndProc.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // wParam contains type of system event.
            // Check if a Maximize event occurred.
            if (m.Msg == Common.WM_SYSCOMMAND && ((int)m.WParam & 0xFFF0) == Common.SC_MAXIMIZE)
            {
                this.MinimizeInTray();
            }
            // Check if user is shutting down (OS)
            if (m.Msg == MainForm.WM_QUERYENDSESSION)
            {
                // Set before the message reaches base.WndProc, so the close that follows is let
                // through.
                endSessionPending = true;
            }
            // The session does not end after all (wParam is 0): closing hides to the tray again.
            if (m.Msg == MainForm.WM_ENDSESSION && m.WParam == IntPtr.Zero)
            {
                endSessionPending = false;
            }
            // Let window procedure handle all other events.
            base.WndProc(ref m);
        }

        /// <summary>
        /// Refreshes the display
        /// </summary>
        private void UpdateDisplay()
        {
            string newText = string.Empty;
            bool isTransferring = false;
            bool isTransientError = false;
            bool isSuspended = false;
            int numDownloads = 0;
            
            try
            {
                // Nothing is cached between ticks except bitsJobsOld. Each call creates a fresh
                // Manager and reads the current job list.
                Microsoft.Msdn.Samples.BITS.Manager managerJob = new Microsoft.Msdn.Samples.BITS.Manager();
                Microsoft.Msdn.Samples.BITS.JobCollection collJob = managerJob.GetListofJobs();
                // The array is sized to the job count so that bitsJobs[x] always describes
                // collJob[x].
                this.bitsJobs = new BITSJob[collJob.Count];
                numDownloads = collJob.Count;
                if (collJob.Count>0)
                {
                    // Suspended is assumed whenever at least one job exists, and any job not
                    // Suspended clears it. The label therefore reads "Suspended" only when every
                    // job is Suspended. With zero jobs it stays false and the label falls through
                    // to "Idle".
                    isSuspended = true;
                }
                for (int x = 0; x < collJob.Count; x++)
                {
                    // A job found in the Transferred state is completed during the refresh and
                    // announced with an eight-second completion balloon.
                    if (collJob[x].State == JobState.Transferred)
                    {
                        collJob[x].Complete();
                        // Popup notification.
                        icoTray.ShowBalloonTip(8000, "BITS Download Manager",
                            "Download complete: " + collJob[x].DisplayName, ToolTipIcon.Info);
                    }
                    this.bitsJobs[x] = new BITSJob();
                    this.bitsJobs[x].Guid = collJob[x].ID;
                    this.bitsJobs[x].Status = collJob[x].State;

                    //display "transferring" when app is transferring data
                    if (collJob[x].State == Microsoft.Msdn.Samples.BITS.JobState.Transferring)
                    {
                        isTransferring = true;
                    }

                    //display "TransientError" when a job has a transient error
                    if (collJob[x].State == Microsoft.Msdn.Samples.BITS.JobState.TransientError)
                    {
                        isTransientError = true;
                    }
                    
                    //display "Suspended" when all jobs are suspended
                    if( isSuspended == true && collJob[x].State != Microsoft.Msdn.Samples.BITS.JobState.Suspended)
                    {
                        isSuspended = false;
                    }
                    // Progress stays 0 until more than 10 bytes have moved; after that it is the
                    // transferred share of the total times 100, rounded to two places.
                    decimal progress = 0;
                    if (collJob[x].Progress.BytesTransferred > 10)
                    {
                        progress = Math.Round(100 * (collJob[x].Progress.BytesTransferred / collJob[x].Progress.BytesTotal), 2);
                    }
                    // The int cast drops the fraction left by rounding: 42.57 is stored as 42.
                    this.bitsJobs[x].Progress = (int)progress;
                    Uri uri;
                    Microsoft.Msdn.Samples.BITS.JobFile[] files = collJob[x].Files();
                    // Only the first file's names are shown. A job with no file yet leaves Source
                    // and Destination null, and a remote name that is not an absolute URI leaves
                    // Source null; such grid cells stay empty.
                    bool success = Uri.TryCreate(files.Length > 0 ? files[0].RemoteName : null, UriKind.Absolute, out uri);
                    if (success)
                    {
                        this.bitsJobs[x].Source = uri;
                    }
                    else
                    {
                        this.bitsJobs[x].Source = null;
                    }
                    this.bitsJobs[x].Destination = files.Length > 0 ? files[0].LocalName : null;
                    // This runs before bitsJobsOld is replaced further down, so the comparison is
                    // against the previous tick's jobs. The balloon names the file from
                    // Destination, which is null for a job with no file.
                    if (this.IsNewJob(collJob[x].ID))
                    {
                        // Popup notification.
                        icoTray.ShowBalloonTip(8000, "BITS Download Manager",
                            "Download of " + Common.GetFilenameFromPath( this.bitsJobs[x].Destination) +
                            " added to BITS download queue.",
                            ToolTipIcon.Info);
                    }
                }
                // The copy is taken after every entry is filled, so the next call compares against
                // the complete current list.
                this.bitsJobsOld = (BITSJob[])this.bitsJobs.Clone();
                // Selection is restored by row index, not by GUID. The grid is cleared and
                // refilled on every tick, so if a job above the selected one disappears, the
                // selection moves to the job that takes its index; -1 matches no row.
                int selectedRow = GetSelectedRowIndex();
                this.dgvJobs.Rows.Clear();
                for (int x = 0; x < this.bitsJobs.Length; x++)
                {
                    int newIndex = this.dgvJobs.Rows.Add(
                        this.bitsJobs[x].Guid,
                        this.bitsJobs[x].Status.ToString(),
                        this.bitsJobs[x].Progress,
                        this.bitsJobs[x].Source,
                        this.bitsJobs[x].Destination);
                    if (selectedRow == newIndex)
                    {
                        this.dgvJobs.Rows[newIndex].Selected = true;
                    }
                }
                // All items follow the grid selection, including the "All" items and the tray
                // items. With no row selected even Suspend All is disabled.
                if (this.dgvJobs.SelectedRows.Count > 0)
                {
                    this.mnuDownloadsSuspend.Enabled = true;
                    this.mnuDownloadsResume.Enabled = true;
                    this.mnuDownloadsCancel.Enabled = true;
                    this.mnuDownloadsSuspendAll.Enabled = true;
                    this.mnuDownloadsResumeAll.Enabled = true;
                    this.mnuDownloadsCancelAll.Enabled = true;
                    this.cmsDownloadsSuspend.Enabled = true;
                    this.cmsDownloadsResume.Enabled = true;
                    this.cmsDownloadsCancel.Enabled = true;
                    this.cmsDownloadsSuspendAll.Enabled = true;
                    this.cmsDownloadsResumeAll.Enabled = true;
                    this.cmsDownloadsCancelAll.Enabled = true;
                    this.cmsTraySuspendAll.Enabled = true;
                    this.cmsTrayResumeAll.Enabled = true;
                    this.cmsTrayCancelAll.Enabled = true;
                }
                else
                {
                    this.mnuDownloadsSuspend.Enabled = false;
                    this.mnuDownloadsResume.Enabled = false;
                    this.mnuDownloadsCancel.Enabled = false;
                    this.mnuDownloadsSuspendAll.Enabled = false;
                    this.mnuDownloadsResumeAll.Enabled = false;
                    this.mnuDownloadsCancelAll.Enabled = false;
                    this.cmsDownloadsSuspend.Enabled = false;
                    this.cmsDownloadsResume.Enabled = false;
                    this.cmsDownloadsCancel.Enabled = false;
                    this.cmsDownloadsSuspendAll.Enabled = false;
                    this.cmsDownloadsResumeAll.Enabled = false;
                    this.cmsDownloadsCancelAll.Enabled = false;
                    this.cmsTraySuspendAll.Enabled = false;
                    this.cmsTrayResumeAll.Enabled = false;
                    this.cmsTrayCancelAll.Enabled = false;
                }
                
                //Set status
                newText = "BITS Download Manager - ";
                if (isTransferring==true)
                {
                    newText += "Transferring";
                }    
               
                //insert a comma if downloading and if TransientError
                if (isTransientError == true)
                {
                    if (isTransferring == true)
                    {
                        newText += ", TransientError";
                    }
                    else
                    {
                        newText += "TransientError";
                    }
                }
                if (isSuspended == true)
                {
                    newText += "Suspended";
                }
                // Idle is shown when none of the three flags is set, and only then is the download
                // count left out. So a list holding only queued, connecting or errored jobs still
                // reads Idle.
                if ((isSuspended == false) & (isTransferring == false) & (isTransientError == false))
                {
                    newText += "Idle";
                }
                else
                {
                    //display number of downloads
                    newText +="\nDownloads: " + numDownloads;
                }

                //the tray icon text may not exceed 63 characters
                if (newText.Length > 63)
                {
                    newText = newText.Substring(0, 63);
                }

                icoTray.Text = newText;
            }
            catch (Microsoft.Msdn.Samples.BITS.BitsException ex)
            {
                // The timer rests while the box is open, so an error that persists does not stack
                // a new box every second.
                this.tmrGridRefresh.Stop();
                Common.DisplayMessageBox("BITS Error:\n\n" + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The timer is restarted only if Auto Refresh is still checked, so a user who
                // turned refreshing off keeps it off after the error.
                this.tmrGridRefresh.Enabled = this.mnuDownloadsAutoRefresh.Checked;
            }
            catch (Exception ex)
            {
                this.tmrGridRefresh.Stop();
                Common.DisplayMessageBox("Error:\n\n" + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.tmrGridRefresh.Enabled = this.mnuDownloadsAutoRefresh.Checked;
            }
        }

        /// <summary>
        /// Linear search by GUID through the previous snapshot. It returns false whenever there is
        /// no previous snapshot, so the first refresh announces nothing.
        /// </summary>
        private bool IsNewJob(Guid guidJobID)
        {
            bool isNew = false;
            if (this.bitsJobsOld != null)
            {
                isNew = true;
                for (int x = 0; x < this.bitsJobsOld.Length; x++)
                {
                    if (this.bitsJobsOld[x].Guid == guidJobID)
                    {
                        isNew = false;
                        break;  
                    }
                }
            }
            return isNew;
        }

        /// <summary>
        /// A Windows Forms timer ticks on the UI thread, so UpdateDisplay can touch controls
        /// directly.
        /// </summary>
        private void tmrGridRefresh_Tick(object sender, EventArgs e)
        {
            UpdateDisplay();
        }

        /// <summary>
        /// UpdateDisplay disables this item when no row is selected. Any exception from looking up
        /// or suspending the job is shown in a message box, and the grid picks up the new state on
        /// the next tick.
        /// </summary>
        private void mnuDownloadsSuspend_Click(object sender, EventArgs e)
        {
            try
            {
                Microsoft.Msdn.Samples.BITS.Job job = GetSelectedJob();
                job.Suspend();
            }
            catch (Microsoft.Msdn.Samples.BITS.BitsException ex)
            {
                Common.DisplayMessageBox("BITS Error:\n\n" + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                Common.DisplayMessageBox("Error:\n\n" + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        
        /// <summary>
        /// Same pattern as suspend. The job is looked up again by the GUID in the selected row, so
        /// it works even if the grid order changed.
        /// </summary>
        private void mnuDownloadsResume_Click(object sender, EventArgs e)
        {
            try
            {
                Microsoft.Msdn.Samples.BITS.Job job = GetSelectedJob();
                job.ResumeJob();
            }
            catch (Microsoft.Msdn.Samples.BITS.BitsException ex)
            {
                Common.DisplayMessageBox("BITS Error:\n\n" + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                Common.DisplayMessageBox("Error:\n\n" + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Asks for confirmation with No as the default button. After a cancel it refreshes at
        /// once, so the row goes away without waiting for the next tick.
        /// </summary>
        private void mnuDownloadsCancel_Click(object sender, EventArgs e)
        {
            try
            {
                DialogResult result = System.Windows.Forms.MessageBox.Show("Cancel download?",
                    "BITS Download Manager", System.Windows.Forms.MessageBoxButtons.YesNo,
                    System.Windows.Forms.MessageBoxIcon.Question,
                    System.Windows.Forms.MessageBoxDefaultButton.Button2);
                if (result == DialogResult.Yes)
                {
                    Microsoft.Msdn.Samples.BITS.Job job = GetSelectedJob();
                    job.Cancel();
                    UpdateDisplay();
                }
            }
            catch (Microsoft.Msdn.Samples.BITS.BitsException ex)
            {
                Common.DisplayMessageBox("BITS Error:\n\n" + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                Common.DisplayMessageBox("Error:\n\n" + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        
        /// <summary>
        /// Works on a freshly fetched list, not on the grid. An exception from one job ends the
        /// loop, so the jobs after it keep their state and one message box reports the error.
        /// </summary>
        private void mnuDownloadsSuspendAll_Click(object sender, EventArgs e)
        {
            try
            {
                Microsoft.Msdn.Samples.BITS.Manager managerJob = new Microsoft.Msdn.Samples.BITS.Manager();
                Microsoft.Msdn.Samples.BITS.JobCollection collJob = managerJob.GetListofJobs();
                foreach (Microsoft.Msdn.Samples.BITS.Job job in collJob)
                {
                    job.Suspend();
                }
            }
            catch (Microsoft.Msdn.Samples.BITS.BitsException ex)
            {
                Common.DisplayMessageBox("BITS Error:\n\n" + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                Common.DisplayMessageBox("Error:\n\n" + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Same pattern as Suspend All: if one job fails to resume, the loop stops and the
        /// remaining jobs are left as they were.
        /// </summary>
        private void mnuDownloadsResumeAll_Click(object sender, EventArgs e)
        {
            try
            {
                Microsoft.Msdn.Samples.BITS.Manager managerJob = new Microsoft.Msdn.Samples.BITS.Manager();
                Microsoft.Msdn.Samples.BITS.JobCollection collJob = managerJob.GetListofJobs();
                foreach (Microsoft.Msdn.Samples.BITS.Job job in collJob)
                {
                    job.ResumeJob();
                }
            }
            catch (Microsoft.Msdn.Samples.BITS.BitsException ex)
            {
                Common.DisplayMessageBox("BITS Error:\n\n" + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                Common.DisplayMessageBox("Error:\n\n" + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Confirmed once for the whole list, then each job is cancelled in turn and the grid is
        /// refreshed. A failure part-way leaves the later jobs untouched and skips that refresh.
        /// </summary>
        private void mnuDownloadsCancelAll_Click(object sender, EventArgs e)
        {
            try
            {
                DialogResult result = System.Windows.Forms.MessageBox.Show("Cancel all downloads?",
                    "BITS Download Manager", System.Windows.Forms.MessageBoxButtons.YesNo,
                    System.Windows.Forms.MessageBoxIcon.Question,
                    System.Windows.Forms.MessageBoxDefaultButton.Button2);
                if (result == DialogResult.Yes)
                {
                    Microsoft.Msdn.Samples.BITS.Manager managerJob = new Microsoft.Msdn.Samples.BITS.Manager();
                    Microsoft.Msdn.Samples.BITS.JobCollection collJob = managerJob.GetListofJobs();
                    foreach (Microsoft.Msdn.Samples.BITS.Job job in collJob)
                    {
                        job.Cancel();
                    }
                    UpdateDisplay();
                }
            }
            catch (Microsoft.Msdn.Samples.BITS.BitsException ex)
            {
                Common.DisplayMessageBox("BITS Error:\n\n" + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                Common.DisplayMessageBox("Error:\n\n" + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Grid context-menu items reuse the main-menu handlers. Those handlers ignore sender, so
        /// passing the context item through changes nothing.
        /// </summary>
        private void cmsDownloadsSuspend_Click(object sender, EventArgs e)
        {
            this.mnuDownloadsSuspend_Click(sender, e);
        }

        private void cmsDownloadsResume_Click(object sender, EventArgs e)
        {
            this.mnuDownloadsResume_Click(sender, e);
        }

        private void cmsDownloadsCancel_Click(object sender, EventArgs e)
        {
            this.mnuDownloadsCancel_Click(sender, e);
        }

        private void cmsDownloadsSuspendAll_Click(object sender, EventArgs e)
        {
            this.mnuDownloadsSuspendAll_Click(sender, e);
        }

        private void cmsDownloadsResumeAll_Click(object sender, EventArgs e)
        {
            this.mnuDownloadsResumeAll_Click(sender, e);
        }

        private void cmsDownloadsCancelAll_Click(object sender, EventArgs e)
        {
            this.mnuDownloadsCancelAll_Click(sender, e);
        }

        /// <summary>
        /// MultiSelect is off, so at most one row is selected. The method returns that row's index,
        /// or -1 when none is selected.
        /// </summary>
        private int GetSelectedRowIndex()
        {
            DataGridViewSelectedRowCollection rows = this.dgvJobs.SelectedRows;
            int selectedRow = -1;
            if (rows.Count > 0)
            {
                selectedRow = rows[0].Index;
            }
            return selectedRow;
        }

        /// <summary>
        /// Parses the hidden GUID cell's text back into a Guid. With no selection the index is -1
        /// and the row lookup throws, and the calling handlers' catch blocks report it.
        /// </summary>
        private Guid GetSelectedDownloadGuid()
        {
            int selectedRow = GetSelectedRowIndex();
            return new Guid(dgvJobs.Rows[selectedRow].Cells[this.colDownloadGuid.Name].Value.ToString());
        }

        /// <summary>
        /// Each call asks a new Manager for the job by GUID, so actions target the live BITS job,
        /// not the snapshot entry.
        /// </summary>
        private Microsoft.Msdn.Samples.BITS.Job GetSelectedJob()
        {
            Microsoft.Msdn.Samples.BITS.Manager bitsManager = new Microsoft.Msdn.Samples.BITS.Manager();
            return bitsManager.GetJob(this.GetSelectedDownloadGuid());
        }
        #endregion

        #region MainForm_Events
        /// <summary>
        /// Fills the grid right away instead of after the first one-second tick, and sets
        /// bitsJobsOld so that jobs added later get an "added" balloon.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            UpdateDisplay();
        }

        /// <summary>
        /// Clicking any balloon, whether for a completed or an added download, brings the window
        /// back.
        /// </summary>
        private void icoTray_BalloonTipClicked(object sender, EventArgs e)
        {
            this.Visible = true;
            // Show form on taskbar.
            this.ShowInTaskbar = true;
            // Activate form so it restores state.
            this.Activate();
        }

        /// <summary>
        /// Only an OK result refreshes and shows a balloon. The file name for the balloon comes
        /// from the URL text, not from the job's destination, and the URL box is left unchanged.
        /// </summary>
        private void btnAddDownload_Click(object sender, EventArgs e)
        {
            DialogResult result = Common.AddDownloadToBITSQueue(this.txtURL.Text);
            if (result == DialogResult.OK)
            {
                this.UpdateDisplay();
                icoTray.ShowBalloonTip(8000, "BITS Download Manager",
                    "Download of " + Common.GetFilenameFromURL(this.txtURL.Text) + " added to BITS download queue.",
                    ToolTipIcon.Info);
            }

        }

        /// <summary>
        /// CheckOnClick flips Checked before Click is raised, so the timer follows the item's new
        /// state.
        /// </summary>
        private void mnuDownloadsAutoRefresh_Click(object sender, EventArgs e)
        {
            this.tmrGridRefresh.Enabled = this.mnuDownloadsAutoRefresh.Checked;
        }

        private void cmsTrayExit_Click(object sender, EventArgs e)
        {
            // Hidden first: under Mono a tray icon still shown at exit is hidden again by its
            // finalizer after the message loop is gone, which crashes or hangs the process.
            this.icoTray.Visible = false;
            Application.Exit();
            // Dispose runs after Application.Exit returns and releases the components container,
            // tray icon included.
            this.Dispose(true);
        }

        /// <summary>
        /// The tray "All" items share the main-menu handlers, confirmation prompt included.
        /// </summary>
        private void cmsTraySuspendAll_Click(object sender, EventArgs e)
        {
            this.mnuDownloadsSuspendAll_Click(sender, e);
        }

        private void cmsTrayResumeAll_Click(object sender, EventArgs e)
        {
            this.mnuDownloadsResumeAll_Click(sender, e);
        }

        private void cmsTrayCancelAll_Click(object sender, EventArgs e)
        {
            this.mnuDownloadsCancelAll_Click(sender, e);
        }

        /// <summary>
        /// Same restore steps as the tray Show item, triggered by double-clicking the icon.
        /// </summary>
        private void icoTray_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            this.Visible = true;
            // Show form on taskbar.
            this.ShowInTaskbar = true;
            // Activate form so it restores state.
            this.Activate();
        }

        /// <summary>
        /// A form shown with ShowDialog is not disposed when it closes, so it is disposed here once
        /// the dialog returns.
        /// </summary>
        private void mnuHelpAbout_Click(object sender, EventArgs e)
        {
            AboutForm frmAbout = new AboutForm();
            frmAbout.ShowDialog();
            frmAbout.Dispose();
        }

        /// <summary>
        /// Modal, like the About box, and disposed as soon as it closes. Any settings handling
        /// happens inside OptionsForm.
        /// </summary>
        private void mnuToolsOptions_Click(object sender, EventArgs e)
        {
            OptionsForm frmOptions = new OptionsForm();
            frmOptions.ShowDialog();
            frmOptions.Dispose();
        }

        /// <summary>
        /// The tray entry opens the same modal options dialog as Tools &gt; Options.
        /// </summary>
        private void cmsTrayOptions_Click(object sender, EventArgs e)
        {
            this.mnuToolsOptions_Click(sender, e);
        }
        #endregion
    }
}
