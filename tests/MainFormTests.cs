using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BriroLin.BITS.Properties;
using Microsoft.Msdn.Samples.BITS;
using Xunit;

namespace BriroLin.BITS.Tests
{
    /// <summary>
    /// The jobs of the download manager, driven through MainForm's button and menus against a
    /// local HTTP server, with the BITS stand-in behind them.
    /// </summary>
    public class MainFormTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "bits-test-" + Guid.NewGuid().ToString("N"));
        private readonly TestServer server = new TestServer();
        private readonly MainForm form = new MainForm();
        private readonly DataGridView grid;
        private readonly NotifyIcon tray;
        private string message;

        public MainFormTests()
        {
            Directory.CreateDirectory(folder);
            // Set in memory only, so the Save As dialog opens in this test's folder.
            Settings.Default.DownloadFolder = folder;
            form.Show();
            grid = (DataGridView)form.Controls["dgvJobs"];
            // The tray icon is a component, not a control, so it comes from the private field.
            tray = (NotifyIcon)typeof(MainForm).GetField("icoTray", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        public void Dispose()
        {
            // Every queued BITS job is cancelled, not just this test's, so each test starts with
            // an empty queue.
            foreach (Job job in new Manager().GetListofJobs())
            {
                job.Cancel();
            }
            server.Dispose();
            if (!form.IsDisposed)
            {
                // Exit, since Close only hides to the tray; skipped when the test already exited.
                Click(MenuItem(tray.ContextMenuStrip.Items, "E&xit"));
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void StartShowsTheWindowAndFollowsTheQueue()
        {
            Assert.Equal("BITS Download Manager", form.Text);
            Assert.Equal(new[] { "&Downloads", "&Tools", "&Help" }, form.MainMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text));
            Assert.Equal(new[] { "Status", "Progress", "Source URL", "Destination" },
                grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).Select(c => c.HeaderText));
            Assert.Equal("http://", form.Controls["txtURL"].Text);
            Assert.True(tray.Visible);
            // A job queued from elsewhere shows up on the next refresh.
            Job job = new Manager().CreateJob("outside");
            // Never resumed, so the job stays in its initial Suspended state.
            job.AddFile(server.Url + "file.bin", Path.Combine(folder, "outside.bin"));
            WaitFor(() => grid.Rows.Count == 1);
            Assert.Equal("Suspended", Status(0));
        }

        [Fact]
        public void AddDownloadQueuesItAndCompletesTheFile()
        {
            string path = Add("file.bin");
            // A completed job's row leaves the grid, so both conditions mark the end.
            WaitFor(() => File.Exists(path) && grid.Rows.Count == 0);
            Assert.Equal(TestServer.Content, File.ReadAllBytes(path));
            Assert.Equal(new[] { path }, Directory.GetFiles(folder));
            Assert.Equal(0, new Manager().GetListofJobs().Count);
        }

        [Fact]
        public void AddDownloadRefusesAnInvalidUrlOrACancelledSave()
        {
            // The bare scheme, the text box's initial text, is refused.
            form.Controls["txtURL"].Text = "http://";
            Answer("OK");
            Click(form.Controls["btnAddDownload"]);
            Assert.StartsWith("Please enter a valid URL", message);

            form.Controls["txtURL"].Text = server.Url + "file.bin";
            Answer("Cancel");
            Click(form.Controls["btnAddDownload"]);
            Assert.Equal("Save As", message);
            Assert.Equal(0, new Manager().GetListofJobs().Count);
        }

        [Fact]
        public void SuspendAndResumeTheSelectedDownload()
        {
            // The server holds slow.bin half sent, keeping the job Transferring until Gate is set.
            string path = Add("slow.bin");
            WaitFor(() => grid.Rows.Count == 1 && Status(0) == "Transferring");
            grid.Rows[0].Selected = true;
            Click(MenuItem(form.MainMenuStrip.Items, "&Downloads", "&Suspend Download"));
            WaitFor(() => Status(0) == "Suspended");

            Click(grid.ContextMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Text == "&Resume Download"));
            WaitFor(() => Status(0) == "Transferring");
            // Gate stays set, so later slow requests are no longer held.
            server.Gate.Set();
            WaitFor(() => File.Exists(path) && grid.Rows.Count == 0);
            Assert.Equal(TestServer.Content, File.ReadAllBytes(path));
        }

        [Fact]
        public void CancelAsksAndYesRemovesTheJobAndItsPartialFile()
        {
            Add("slow.bin");
            WaitFor(() => grid.Rows.Count == 1 && Status(0) == "Transferring");
            grid.Rows[0].Selected = true;
            ToolStripItem cancel = MenuItem(form.MainMenuStrip.Items, "&Downloads", "&Cancel Download");
            // No must leave the job queued.
            Answer("No");
            Click(cancel);
            Assert.Equal("Cancel download?", message);
            Assert.Equal(1, new Manager().GetListofJobs().Count);

            Answer("Yes");
            Click(cancel);
            // Checked without waiting: Cancel removes the row at once, not on a refresh.
            Assert.Equal(0, grid.Rows.Count);
            Assert.Equal(0, new Manager().GetListofJobs().Count);
            WaitFor(() => Directory.GetFiles(folder).Length == 0);
        }

        [Fact]
        public void TrayMenuSuspendsResumesAndCancelsAllWhileItsTextTellsTheState()
        {
            Add("slow1.bin");
            Add("slow2.bin");
            WaitFor(() => grid.Rows.Count == 2 && Status(0) == "Transferring" && Status(1) == "Transferring");
            grid.Rows[0].Selected = true;
            // The tray text is the title and state, a newline, then the job count.
            WaitFor(() => tray.Text == "BITS Download Manager - Transferring\nDownloads: 2");

            Click(MenuItem(tray.ContextMenuStrip.Items, "S&uspend All Downloads"));
            WaitFor(() => Status(0) == "Suspended" && Status(1) == "Suspended");
            WaitFor(() => tray.Text == "BITS Download Manager - Suspended\nDownloads: 2");

            Click(MenuItem(tray.ContextMenuStrip.Items, "R&esume All Downloads"));
            WaitFor(() => Status(0) == "Transferring" && Status(1) == "Transferring");

            Answer("Yes");
            Click(MenuItem(tray.ContextMenuStrip.Items, "C&ancel All Downloads"));
            Assert.Equal("Cancel all downloads?", message);
            Assert.Equal(0, grid.Rows.Count);
            // With nothing queued the count line is dropped, and no refresh is awaited.
            Assert.Equal("BITS Download Manager - Idle", tray.Text);
        }

        [Fact]
        public void AutoRefreshOffStopsFollowingTheQueue()
        {
            // Auto Refresh toggles: this click turns it off, the next one back on.
            Click(MenuItem(form.MainMenuStrip.Items, "&Downloads", "&Auto Refresh"));
            new Manager().CreateJob("unseen").AddFile(server.Url + "file.bin", Path.Combine(folder, "unseen.bin"));
            Pump(TimeSpan.FromSeconds(2.5));
            Assert.Equal(0, grid.Rows.Count);

            Click(MenuItem(form.MainMenuStrip.Items, "&Downloads", "&Auto Refresh"));
            WaitFor(() => grid.Rows.Count == 1);
        }

        [Fact]
        public void ClosingHidesToTheTrayShowBringsItBackAndExitEnds()
        {
            // Closing only hides the window; the form isn't disposed.
            form.Close();
            Assert.False(form.Visible);
            Assert.False(form.IsDisposed);
            Click(MenuItem(tray.ContextMenuStrip.Items, "&Show BITS Download Manager"));
            Assert.True(form.Visible);
            Click(MenuItem(tray.ContextMenuStrip.Items, "E&xit"));
            Assert.True(form.IsDisposed);
            Assert.False(tray.Visible);
        }

        [Fact]
        public void OptionsKeepTheDownloadFolderWhereTheSaveDialogOpens()
        {
            string chosen = Path.Combine(folder, "chosen");
            Directory.CreateDirectory(chosen);
            // Armed before the click: the dialog blocks the click until closed, and only this
            // timer, ticking in its message loop, answers it.
            Answer("OK", dialog => dialog.Controls["txtDownloadFolder"].Text = chosen);
            Click(MenuItem(form.MainMenuStrip.Items, "&Tools", "&Options"));
            // Cancel must keep the folder OK saved, not the text typed here.
            Answer("Cancel", dialog => dialog.Controls["txtDownloadFolder"].Text = "not kept");
            Click(MenuItem(tray.ContextMenuStrip.Items, "Options..."));
            // Reload rereads the saved setting, proving OK wrote it rather than memory alone.
            Settings.Default.Reload();
            Assert.Equal(chosen, Settings.Default.DownloadFolder);

            form.Controls["txtURL"].Text = server.Url + "file.bin";
            // Save As opens in the chosen folder, so the file lands there.
            Answer("Save");
            Click(form.Controls["btnAddDownload"]);
            WaitFor(() => File.Exists(Path.Combine(chosen, "file.bin")));
        }

        [Fact]
        public void AboutOpensAndClosesWithOK()
        {
            Answer("OK");
            Click(MenuItem(form.MainMenuStrip.Items, "&Help", "&About BITS Download Manager"));
            Assert.Equal("About BITS Download Manager", message);
        }

        [Fact]
        public void UnreachableServerMissingFileAndBitsErrorsAreShown()
        {
            // FreePort's probe is stopped already, so nothing listens on this port.
            form.Controls["txtURL"].Text = "http://127.0.0.1:" + TestServer.FreePort() + "/closed.bin";
            Answer("Save");
            Click(form.Controls["btnAddDownload"]);
            Add("missing.bin");
            WaitFor(() => grid.Rows.Count == 2 && Status(0) == "TransientError" && Status(1) == "Error");
            WaitFor(() => tray.Text == "BITS Download Manager - TransientError\nDownloads: 2");

            grid.Rows[0].Selected = true;
            ToolStripItem suspend = MenuItem(form.MainMenuStrip.Items, "&Downloads", "&Suspend Download");
            WaitFor(() => suspend.Enabled);
            // Cancelled behind the form's back, so Suspend acts on a job BITS no longer has.
            new Manager().GetListofJobs()[0].Cancel();
            Answer("OK");
            // Clicked directly: Click would wait for Enabled again, which a refresh may clear once
            // the job is gone.
            suspend.PerformClick();
            Assert.StartsWith("BITS Error:", message);
        }

        [Fact]
        public void ARefreshThatKeepsFailingShowsOneErrorAtATime()
        {
            Add("slow.bin");
            WaitFor(() => grid.Rows.Count == 1);
            grid.Rows[0].Selected = true;
            ToolStripItem cancel = MenuItem(form.MainMenuStrip.Items, "&Downloads", "&Cancel Download");
            WaitFor(() => cancel.Enabled);
            ToolStripItem autoRefresh = MenuItem(form.MainMenuStrip.Items, "&Downloads", "&Auto Refresh");
            // Refresh is off while the stuck job is set up, so nothing fails early.
            Click(autoRefresh);
            // A download whose destination has become a folder can't be completed, so every
            // refresh fails from now on.
            string taken = Path.Combine(folder, "taken");
            Directory.CreateDirectory(taken);
            Job stuck = new Manager().CreateJob("stuck");
            // The destination is an existing folder, so the job reaches Transferred but can't
            // complete.
            stuck.AddFile(server.Url + "file.bin", taken);
            stuck.ResumeJob();
            WaitFor(() => stuck.State == JobState.Transferred);
            Click(autoRefresh);

            // The refresh after Cancel fails; two seconds later the open error boxes are counted,
            // and then closed, the newest first.
            int errors = -1;
            Stopwatch shown = null;
            System.Windows.Forms.Timer counter = new System.Windows.Forms.Timer { Interval = 100 };
            counter.Tick += (sender, e) =>
            {
                List<Form> boxes = Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && f.Text == form.Text).ToList();
                if (boxes.Count > 0 && shown == null)
                {
                    shown = Stopwatch.StartNew();
                }
                // Waiting two seconds past the first box lets later failing refreshes open more.
                if (shown == null || shown.Elapsed < TimeSpan.FromSeconds(2))
                {
                    return;
                }
                // Counted once; errors stays -1 until then.
                if (errors < 0)
                {
                    errors = boxes.Count;
                    stuck.Cancel();
                }
                if (boxes.Count == 0)
                {
                    counter.Dispose();
                }
                else
                {
                    // Newest first, since each box runs inside the modal loop of the one before
                    // it.
                    AllControls(boxes.Last()).OfType<Button>().First(b => b.Text == "OK").PerformClick();
                }
            };
            counter.Start();
            Answer("Yes");
            // Returns only once the confirmation and every error box are closed, each having its
            // own modal loop.
            Click(cancel);
            // Two seconds of failing refreshes must leave only one error box open.
            Assert.Equal(1, errors);
        }

        /// <summary>
        /// Types the server's URL of the file, presses Add Download and saves it in the folder.
        /// </summary>
        private string Add(string file)
        {
            form.Controls["txtURL"].Text = server.Url + file;
            // Armed before the click, as Save As blocks until answered.
            Answer("Save");
            Click(form.Controls["btnAddDownload"]);
            return Path.Combine(folder, file);
        }

        /// <summary>
        /// Arms a timer that answers the next modal dialog with the button, after fill, and keeps
        /// its message (a message box's text, or another form's title).
        /// </summary>
        private void Answer(string button, Action<Form> fill = null)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f != form && f.Visible && f.Modal);
                if (dialog == null)
                {
                    return;
                }
                // Disposed first so the timer answers exactly one dialog.
                timer.Dispose();
                // A message box keeps its text in the private msgbox_text field; other dialogs
                // give their title.
                FieldInfo text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                message = text != null ? (string)text.GetValue(dialog) : dialog.Text;
                fill?.Invoke(dialog);
                AllControls(dialog).OfType<Button>().First(b => b.Text == button).PerformClick();
            };
            timer.Start();
        }

        private static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in AllControls(child))
                {
                    yield return grandChild;
                }
            }
        }

        private static ToolStripItem MenuItem(ToolStripItemCollection items, params string[] texts)
        {
            ToolStripItem item = null;
            foreach (string text in texts)
            {
                item = items.Cast<ToolStripItem>().First(i => i.Text == text);
                // Only menu items have sub-items; after any other item, items becomes null.
                items = (item as ToolStripMenuItem)?.DropDownItems;
            }
            return item;
        }

        /// <summary>
        /// Clicks the button, or the menu item once a refresh has enabled it.
        /// </summary>
        private static void Click(object target)
        {
            ToolStripItem item = target as ToolStripItem;
            if (item != null)
            {
                // Menu items wait for a refresh to enable them; PerformClick ignores a disabled
                // item.
                WaitFor(() => item.Enabled);
                item.PerformClick();
            }
            else
            {
                ((Button)target).PerformClick();
            }
        }

        private string Status(int row)
        {
            return (string)grid.Rows[row].Cells["colStatus"].Value;
        }

        private static void WaitFor(Func<bool> condition)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(20), "timed out");
                Pump(TimeSpan.FromMilliseconds(20));
            }
        }

        private static void Pump(TimeSpan time)
        {
            Stopwatch clock = Stopwatch.StartNew();
            do
            {
                // Timers, refreshes and dialog answers run here on the test thread; at least once,
                // even for zero time.
                Application.DoEvents();
                Thread.Sleep(10);
            }
            while (clock.Elapsed < time);
        }
    }
}
