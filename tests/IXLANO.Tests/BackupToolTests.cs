/*
 * Drives the backup form end to end through its own controls. Each test builds files in a private
 * temp tree, then shows the form on a separate STA thread through withForm. There it sets the text
 * boxes, date picker and check boxes and clicks the buttons, while answerDialogs records every
 * message box text and closes each modal dialog. Afterwards the test checks the file system, the
 * tab-separated lines written to ixlano.mdb and the recorded messages. The constructor moves the
 * process-wide current directory to the temp root so the form finds ixlano.mdb there, and Dispose
 * moves it back before deleting the tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace IXLANO.Tests
{
    /// <summary>
    /// The Optimize Backup Files Tool (Form1), driven through its own controls. Each test works in its
    /// own temp folder, which is also the current directory where the form opens ixlano.mdb.
    /// </summary>
    public class BackupToolTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own GUID-named folder
        /// and shares no files with the others.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "backuptool-" + Guid.NewGuid().ToString("N"));
        readonly string oldDirectory = Environment.CurrentDirectory;
        readonly string source, destination, db;
        readonly List<string> messages = new List<string>();
        /// <summary>
        /// This timestamp is far older than the cutoff that archive sets in the picker, so a file
        /// stamped with it is archived. Files stamped with UtcNow stay where they are.
        /// </summary>
        static readonly DateTime old = new DateTime(2000, 1, 2, 3, 4, 5, DateTimeKind.Utc);

        public BackupToolTests()
        {
            source = Path.Combine(root, "src");
            destination = Path.Combine(root, "archive");
            db = Path.Combine(root, "ixlano.mdb");
            // Creating src/sub also creates src and the root. Tests put files at both levels to
            // check that the relative path is kept under the destination.
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            Environment.CurrentDirectory = root;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldDirectory;
            // The recursive delete removes archive and ixlano.mdb with the rest. It runs after the
            // current directory has left the tree.
            Directory.Delete(root, true);
        }

        /// <summary>
        /// The write time is set after writing, because the write itself stamps the file with the
        /// current time. The full path is returned for the assertions.
        /// </summary>
        string file(string relative, DateTime writeTimeUtc, string content = "data")
        {
            string path = Path.Combine(source, relative);
            File.WriteAllText(path, content);
            File.SetLastWriteTimeUtc(path, writeTimeUtc);
            return path;
        }

        /// <summary>
        /// Shows the form on its own UI thread and runs <paramref name="act"/> there. Each modal
        /// dialog the form opens is answered from a timer: a message box is recorded and answered Yes
        /// (OK for the plain ones), a folder dialog is confirmed on the folder it was given.
        /// </summary>
        void withForm(Action<Form1> act)
        {
            // The thread lambda captures this and it is read after Join, which orders the write
            // before the read.
            Exception error = null;
            var ui = new Thread(() => {
                try {
                    // A Windows Forms timer ticks through this thread's message loop, including
                    // the loop a modal ShowDialog runs. So a blocking dialog is answered on the
                    // same thread that opened it, without any cross-thread call.
                    using (var timer = new System.Windows.Forms.Timer { Interval = 50 }) {
                        timer.Tick += (s, e) => answerDialogs();
                        timer.Start();
                        using (var form = new Form1()) {
                            form.Show();
                            // Lets the form handle its pending load and paint messages before the
                            // test touches its controls.
                            Application.DoEvents();
                            act(form);
                        }
                    }
                } catch (Exception ex) {
                    error = ex;
                }
            });
            // Windows Forms controls and common dialogs require a single-threaded apartment.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // A dialog that nobody answers would block the UI thread for good. The one-minute
            // bound turns that into a failed assertion instead of a hung run.
            Assert.True(ui.Join(TimeSpan.FromMinutes(1)), "the form did not finish");
            // Assertion failures raised inside act surface on the test thread, with the original
            // exception kept as the inner one.
            if (error != null) throw new Exception("UI thread failed", error);
        }

        void answerDialogs()
        {
            // The list is copied with ToList first, because setting DialogResult closes a form and
            // changes OpenForms while it is being walked.
            foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) {
                // A form counts as a message box when it has a private instance field msgbox_text,
                // read through reflection. Every other modal form is closed by clicking its
                // AcceptButton.
                FieldInfo text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null) {
                    // The text is recorded before the box is closed, so messages keeps the order
                    // in which the boxes appeared.
                    messages.Add((string)text.GetValue(dialog));
                    dialog.DialogResult = DialogResult.Yes;
                } else {
                    ((Button)dialog.AcceptButton).PerformClick();
                }
            }
        }

        /// <summary>
        /// Other options stay at the form's defaults. The database tests show that use-database
        /// starts checked, because rows appear without anyone setting CheckBox1.
        /// </summary>
        void archive(Form1 form)
        {
            form.TextBox1.Text = source;
            form.TextBox2.Text = destination;
            form.DateTimePicker1.Value = new DateTime(2010, 1, 1);
            form.Button1.PerformClick();
        }

        /// <summary>
        /// Empty lines are dropped, so an empty file or a trailing newline yields no rows.
        /// </summary>
        string[] rows() => File.ReadAllLines(db).Where(l => l.Length > 0).ToArray();

        [Fact]
        public void ArchiveMovesOldFilesAndLeavesReadOnlyShortcuts()
        {
            // An empty ixlano.mdb lets inserts succeed. Without the file, the form reports a
            // connection error, as the missing-database test checks.
            File.WriteAllText(db, "");
            string oldFile = file(Path.Combine("sub", "old.txt"), old);
            string newFile = file("new.txt", DateTime.UtcNow);
            // An old .lnk file must stay put, so existing shortcuts are not archived again.
            string shortcut = file("kept.lnk", old);

            withForm(archive);

            string moved = Path.Combine(destination, "sub", "old.txt");
            Assert.False(File.Exists(oldFile));
            Assert.Equal("data", File.ReadAllText(moved));
            // The moved file is replaced at its old path by the same name with .lnk appended. That
            // file is read-only and its bytes, decoded with the default code page, contain the new
            // path.
            var link = new FileInfo(oldFile + ".lnk");
            Assert.True(link.IsReadOnly);
            Assert.Contains(moved, Encoding.Default.GetString(File.ReadAllBytes(link.FullName)));
            Assert.True(File.Exists(newFile));
            Assert.True(File.Exists(shortcut));
            Assert.False(File.Exists(Path.Combine(destination, "kept.lnk")));
            // The first box is the confirmation asked before any work starts. The last is the
            // summary with both error counters.
            Assert.StartsWith("This process will archive", messages[0]);
            Assert.Equal("Completed.\r\nDatabase errors:0\r\nArchive errors:0", messages.Last());
        }

        [Fact]
        public void FileAlreadyInTheArchiveStaysAndIsReportedAsArchiveError()
        {
            File.WriteAllText(db, "");
            string oldFile = file(Path.Combine("sub", "old.txt"), old);
            string archived = Path.Combine(destination, "sub", "old.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(archived));
            // A file already sits at the target path. The archive run must not overwrite it and
            // must leave the source where it is.
            File.WriteAllText(archived, "earlier");

            withForm(archive);

            Assert.True(File.Exists(oldFile));
            Assert.Equal("earlier", File.ReadAllText(archived));
            // The collision counts as one archive error, while the database counter stays at zero.
            Assert.Equal("Completed.\r\nDatabase errors:0\r\nArchive errors:1", messages.Last());
        }

        [Fact]
        public void EmptySourceIsRefused()
        {
            File.WriteAllText(db, "");

            // Analysis only and no database, so a walk from the drive root would change nothing.
            withForm(form => { form.chkSoloAnalisi.Checked = true; form.CheckBox1.Checked = false; form.TextBox2.Text = destination; form.Button1.PerformClick(); });

            // The empty source box is rejected before any file is looked at.
            Assert.StartsWith("Source directory does not exist.", messages.Last());
        }

        [Fact]
        public void AnalysisOnlyMovesNothingAndStillRecordsRows()
        {
            File.WriteAllText(db, "");
            string oldFile = file(Path.Combine("sub", "old.txt"), old);
            file("new.txt", DateTime.UtcNow);

            // Analysis-only is checked before archive fills the fields and presses start, so this
            // run sees it.
            withForm(form => { form.chkSoloAnalisi.Checked = true; archive(form); });

            Assert.True(File.Exists(oldFile));
            Assert.False(File.Exists(oldFile + ".lnk"));
            Assert.False(Directory.Exists(Path.Combine(destination, "sub")));
            // There is one row for each scanned file, old and new, even though nothing moved.
            Assert.Equal(2, rows().Length);
        }

        [Fact]
        public void UseDatabaseRecordsDateSizeAndPathOfEachFile()
        {
            File.WriteAllText(db, "");
            file(Path.Combine("sub", "old.txt"), old, "12345");
            string newFile = file("new.txt", new DateTime(2030, 6, 7, 8, 9, 10, DateTimeKind.Utc), "1234567");

            withForm(archive);

            // Each row holds the command name, the last write time in UTC to the second, the size
            // in bytes (5 and 7 for the two contents) and a path. The old file's row carries its
            // archive path, so it is written after the move. In this run the file in src is listed
            // before the one in src/sub.
            Assert.Equal(new[] {
                "cmdInsertHFiles\t2030-06-07 08:09:10\t7\t" + newFile,
                "cmdInsertHFiles\t2000-01-02 03:04:05\t5\t" + Path.Combine(destination, "sub", "old.txt"),
            }, rows());
        }

        [Fact]
        public void UncheckedUseDatabaseRecordsNothing()
        {
            File.WriteAllText(db, "");
            file("new.txt", DateTime.UtcNow);

            withForm(form => { form.CheckBox1.Checked = false; archive(form); });

            // With use-database cleared, no row is written and no database error is counted.
            Assert.Empty(rows());
            Assert.Equal("Completed.\r\nDatabase errors:0\r\nArchive errors:0", messages.Last());
        }

        [Fact]
        public void MissingDatabaseIsReportedAndEachInsertCountsAsError()
        {
            file(Path.Combine("sub", "old.txt"), old);
            file("new.txt", DateTime.UtcNow);

            withForm(archive);

            // Without ixlano.mdb the open fails once with the file-not-found text, and the run
            // still goes on. Each of the two files then counts one database error, and the form
            // does not create the file.
            Assert.StartsWith("Error opening DB connection.\r\nCould not find file '" + db + "'", messages[0]);
            Assert.Equal("Completed.\r\nDatabase errors:2\r\nArchive errors:0", messages.Last());
            Assert.False(File.Exists(db));
        }

        [Fact]
        public void BrowseFillsTheFoldersAndTheSummaryFollowsTheDateOrMonthsChoice()
        {
            File.WriteAllText(db, "");
            Directory.CreateDirectory(destination);

            withForm(form => {
                form.FolderBrowserDialog1.SelectedPath = source;
                // Button2 and Button3 each open the folder dialog, which answerDialogs confirms.
                // The chosen path is copied into the source and destination boxes, and both show
                // up in Label3.
                form.Button2.PerformClick();
                form.FolderBrowserDialog1.SelectedPath = destination;
                form.Button3.PerformClick();
                form.DateTimePicker1.Value = new DateTime(2010, 3, 4);
                // Choosing months enables TextBox3 and disables the picker. The summary then uses
                // the month count, here its initial 1.
                form.RadioButton2.Checked = true;
                Assert.True(form.TextBox3.Enabled);
                Assert.False(form.DateTimePicker1.Enabled);
                Assert.Equal("Archive starts from " + source + ", select all files older than 1 month/s and make them accessible from " + destination, form.Label3.Text);
                // Back on the date choice, the summary shows the picker date as two-digit day,
                // full month name and year.
                form.RadioButton1.Checked = true;
                Assert.Contains("older than 04 March 2010, make them", form.Label3.Text);
            });
        }

        [Fact]
        public void HelpOpensTheToolsAddress()
        {
            File.WriteAllText(db, "");
            string log = Path.Combine(root, "explorer.log");
            string path = Environment.GetEnvironmentVariable("PATH");
            // The folder stubs/Explorer from the repository goes first on PATH, so the program the
            // help button starts is resolved there. The test expects that program to write what it
            // received to the file named by EXPLORER_LOG.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(repoRoot(), "stubs", "Explorer") + Path.PathSeparator + path);
            Environment.SetEnvironmentVariable("EXPLORER_LOG", log);
            try {
                withForm(form => form.Button4.PerformClick());
                // The program runs on its own, so the log is polled up to 100 times at 50 ms,
                // about five seconds.
                for (int i = 0; i < 100 && !File.Exists(log); i++) Thread.Sleep(50);
                Assert.Equal("http://www.backup-tools.example", File.ReadAllText(log).Trim());
            } finally {
                // PATH and EXPLORER_LOG are process-wide, so they are restored even when an
                // assertion fails.
                Environment.SetEnvironmentVariable("PATH", path);
                Environment.SetEnvironmentVariable("EXPLORER_LOG", null);
            }
        }

        static string repoRoot()
        {
            // The search walks up from the test binaries' folder to the first ancestor that holds
            // stubs. If no ancestor has it, Parent becomes null at the root and the loop throws.
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent;
            return dir.FullName;
        }
    }
}
