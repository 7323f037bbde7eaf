using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Msdn.Samples.BITS;
using BriroLin.BITS.Properties;

namespace BriroLin.BITS
{
    /// <summary>
    /// Windows constants and the helpers that the forms share.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// The message of a command from the window menu, such as Maximize.
        /// </summary>
        public const int WM_SYSCOMMAND = 0x0112;
        /// <summary>
        /// The WM_SYSCOMMAND command that maximizes the window.
        /// </summary>
        public const int SC_MAXIMIZE = 0xF030;

        public static DialogResult DisplayMessageBox(string text, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, "BITS Download Manager", buttons, icon);
        }

        public static string GetFilenameFromPath(string path)
        {
            return Path.GetFileName(path);
        }

        /// <summary>
        /// The last segment of the URL's path, e.g. report.pdf for http://host/files/report.pdf.
        /// </summary>
        public static string GetFilenameFromURL(string url)
        {
            return Path.GetFileName(new Uri(url).LocalPath);
        }

        /// <summary>
        /// Asks where to save the file at the URL, in the download folder from Options, and queues
        /// its download with BITS. Returns OK only when the download was queued.
        /// </summary>
        public static DialogResult AddDownloadToBITSQueue(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                DisplayMessageBox("Please enter a valid URL to download.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return DialogResult.Cancel;
            }
            using (SaveFileDialog dlgSave = new SaveFileDialog())
            {
                dlgSave.FileName = GetFilenameFromURL(url);
                dlgSave.InitialDirectory = Settings.Default.DownloadFolder;
                DialogResult result = dlgSave.ShowDialog();
                if (result != DialogResult.OK)
                {
                    return result;
                }
                Job job = null;
                try
                {
                    job = new Manager().CreateJob(GetFilenameFromPath(dlgSave.FileName));
                    job.AddFile(url, dlgSave.FileName);
                    job.ResumeJob();
                }
                catch (BitsException ex)
                {
                    // A job left without its file would stay in the queue with nothing to download.
                    if (job != null)
                    {
                        job.Cancel();
                    }
                    DisplayMessageBox("BITS Error:\n\n" + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return DialogResult.Abort;
                }
                return result;
            }
        }
    }
}
