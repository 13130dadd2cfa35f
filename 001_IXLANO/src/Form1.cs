/*
 * Moves files last written before a chosen cutoff out of a source folder tree into a destination
 * tree with the same relative layout, and leaves a read-only shell shortcut at each old location
 * that points to the moved file. The Archive button confirms the options and resolves both roots,
 * then NavigatePath walks the source depth-first. For each non-shortcut file it calls ArchiveFile
 * unless analysis-only is checked. When the database box is checked, it also records the file's
 * UTC write time, size and path through the one prepared OLE DB command built in Initialize. The
 * roots, the command and two error counters are form fields shared by these steps, so a run has to
 * start from the Archive click. The other handlers only rebuild the option summary and switch
 * which cutoff control is enabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace IXLANO
{
    public class Form1 : Form
    {

        /// <summary>
        /// Windows Forms needs a single-threaded apartment for shell dialogs such as the folder
        /// browser used by the Browse buttons.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application.Run(new Form1());
        }

        #region " Codice generato da Progettazione Windows Form "

        public Form1()
            : base()
        {
            // The Load handler runs when the form is first shown, after both InitializeComponent
            // and Initialize, so RefreshView finds every control already created.
            Load += Form1_Load;

            //This call is required by the Windows Form Designer.
            InitializeComponent();
            // Opening the database here means a missing or locked database is reported in a
            // message box before the form appears, and the form still opens afterwards.
            Initialize();
        }

        //Form overrides dispose to clean up the component list.
        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each wrapped control property follows the same pattern: the setter detaches the handler
        /// from the old control and attaches it to the new one, so reassigning a control leaves
        /// exactly one subscription.
        /// </summary>
        private System.Windows.Forms.TextBox _TextBox1;
        internal virtual System.Windows.Forms.TextBox TextBox1 {
            get { return _TextBox1; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set {
                EventHandler value_Validated = TextBox1_Validated;
                if (_TextBox1 != null) {
                    _TextBox1.Validated -= value_Validated;
                }
                _TextBox1 = value;
                if (_TextBox1 != null) {
                    _TextBox1.Validated += value_Validated;
                }
            }
        }

        /// <summary>
        /// Set by the Archive click from the text boxes plus a trailing backslash, so FullName ends
        /// in a separator that ArchiveFile can strip as a prefix.
        /// </summary>
        private System.IO.DirectoryInfo start_path;
        private System.IO.DirectoryInfo dest_path;
        private System.Windows.Forms.Button _Button1;
        internal virtual System.Windows.Forms.Button Button1 {
            get { return _Button1; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set {
                EventHandler value_Click = cmdExectue_Click;
                if (_Button1 != null) {
                    _Button1.Click -= value_Click;
                }
                _Button1 = value;
                if (_Button1 != null) {
                    _Button1.Click += value_Click;
                }
            }
        }

        private System.Windows.Forms.TextBox _TextBox2;
        internal virtual System.Windows.Forms.TextBox TextBox2 {
            get { return _TextBox2; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set {
                EventHandler value_Validated = TextBox2_Validated;
                if (_TextBox2 != null) {
                    _TextBox2.Validated -= value_Validated;
                }
                _TextBox2 = value;
                if (_TextBox2 != null) {
                    _TextBox2.Validated += value_Validated;
                }
            }
        }

        private System.Windows.Forms.CheckBox _chkSoloAnalisi;
        internal virtual System.Windows.Forms.CheckBox chkSoloAnalisi {
            get { return _chkSoloAnalisi; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _chkSoloAnalisi = value; }
        }

        private System.Windows.Forms.Button _Button2;
        internal virtual System.Windows.Forms.Button Button2 {
            get { return _Button2; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set {
                EventHandler value_Click = cmdBrowseSource_Click;
                if (_Button2 != null) {
                    _Button2.Click -= value_Click;
                }
                _Button2 = value;
                if (_Button2 != null) {
                    _Button2.Click += value_Click;
                }
            }
        }

        private System.Windows.Forms.FolderBrowserDialog _FolderBrowserDialog1;
        internal virtual System.Windows.Forms.FolderBrowserDialog FolderBrowserDialog1 {
            get { return _FolderBrowserDialog1; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _FolderBrowserDialog1 = value; }
        }

        private System.Windows.Forms.CheckBox _CheckBox1;
        internal virtual System.Windows.Forms.CheckBox CheckBox1 {
            get { return _CheckBox1; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _CheckBox1 = value; }
        }

        private System.Windows.Forms.CheckBox _CheckBox2;
        internal virtual System.Windows.Forms.CheckBox CheckBox2 {
            get { return _CheckBox2; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _CheckBox2 = value; }
        }

        private System.Windows.Forms.CheckBox _CheckBox3;
        internal virtual System.Windows.Forms.CheckBox CheckBox3 {
            get { return _CheckBox3; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _CheckBox3 = value; }
        }

        private System.Windows.Forms.Button _Button3;
        internal virtual System.Windows.Forms.Button Button3 {
            get { return _Button3; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set {
                EventHandler value_Click = cmdBrowseDestination_Click;
                if (_Button3 != null) {
                    _Button3.Click -= value_Click;
                }
                _Button3 = value;
                if (_Button3 != null) {
                    _Button3.Click += value_Click;
                }
            }
        }

        private System.Windows.Forms.RadioButton _RadioButton1;
        internal virtual System.Windows.Forms.RadioButton RadioButton1 {
            get { return _RadioButton1; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set {
                EventHandler value_CheckedChanged = RadioButton1_CheckedChanged;
                if (_RadioButton1 != null) {
                    _RadioButton1.CheckedChanged -= value_CheckedChanged;
                }
                _RadioButton1 = value;
                if (_RadioButton1 != null) {
                    _RadioButton1.CheckedChanged += value_CheckedChanged;
                }
            }
        }

        private System.Windows.Forms.RadioButton _RadioButton2;
        internal virtual System.Windows.Forms.RadioButton RadioButton2 {
            get { return _RadioButton2; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set {
                EventHandler value_CheckedChanged = RadioButton2_CheckedChanged;
                if (_RadioButton2 != null) {
                    _RadioButton2.CheckedChanged -= value_CheckedChanged;
                }
                _RadioButton2 = value;
                if (_RadioButton2 != null) {
                    _RadioButton2.CheckedChanged += value_CheckedChanged;
                }
            }
        }

        private System.Windows.Forms.TextBox _TextBox3;
        internal virtual System.Windows.Forms.TextBox TextBox3 {
            get { return _TextBox3; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set {
                EventHandler value_Validated = TextBox3_Validated;
                if (_TextBox3 != null) {
                    _TextBox3.Validated -= value_Validated;
                }
                _TextBox3 = value;
                if (_TextBox3 != null) {
                    _TextBox3.Validated += value_Validated;
                }
            }
        }

        private System.Windows.Forms.Label _Label3;
        internal virtual System.Windows.Forms.Label Label3 {
            get { return _Label3; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _Label3 = value; }
        }

        private System.Data.OleDb.OleDbConnection c;
        private System.Data.OleDb.OleDbCommand cmd;
        /// <summary>
        /// The two counters are reset at the start of each run, incremented by NavigatePath and
        /// ArchiveFile, and reported in the completion message.
        /// </summary>
        private long DBErr;
        private long ArchiveErr;
        private System.Windows.Forms.DateTimePicker _DateTimePicker1;
        internal virtual System.Windows.Forms.DateTimePicker DateTimePicker1 {
            get { return _DateTimePicker1; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set {
                EventHandler value_Validated = DateTimePicker1_Validated;
                if (_DateTimePicker1 != null) {
                    _DateTimePicker1.Validated -= value_Validated;
                }
                _DateTimePicker1 = value;
                if (_DateTimePicker1 != null) {
                    _DateTimePicker1.Validated += value_Validated;
                }
            }
        }

        private System.Windows.Forms.Label _Label4;
        internal virtual System.Windows.Forms.Label Label4 {
            get { return _Label4; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _Label4 = value; }
        }

        private System.Windows.Forms.Label _Label5;
        internal virtual System.Windows.Forms.Label Label5 {
            get { return _Label5; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _Label5 = value; }
        }

        private System.Windows.Forms.Label _Label1;
        internal virtual System.Windows.Forms.Label Label1 {
            get { return _Label1; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _Label1 = value; }
        }

        private System.Windows.Forms.Button _Button4;
        internal virtual System.Windows.Forms.Button Button4 {
            get { return _Button4; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set {
                EventHandler value_Click = cmdHelp_Click;
                if (_Button4 != null) {
                    _Button4.Click -= value_Click;
                }
                _Button4 = value;
                if (_Button4 != null) {
                    _Button4.Click += value_Click;
                }
            }
        }

        /// <summary>
        /// Overwritten by every CreateShortCut call, so it only holds the last shortcut written.
        /// </summary>
        private ShellShortcut m_Shortcut;


        //Required by the Windows Form Designer
        private System.ComponentModel.IContainer components;

        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer.  
        //Do not modify it using the code editor.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.TextBox1 = new System.Windows.Forms.TextBox();
            this.Button1 = new System.Windows.Forms.Button();
            this.TextBox2 = new System.Windows.Forms.TextBox();
            this.chkSoloAnalisi = new System.Windows.Forms.CheckBox();
            this.Button2 = new System.Windows.Forms.Button();
            this.FolderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.CheckBox1 = new System.Windows.Forms.CheckBox();
            this.CheckBox2 = new System.Windows.Forms.CheckBox();
            this.CheckBox3 = new System.Windows.Forms.CheckBox();
            this.Button3 = new System.Windows.Forms.Button();
            this.TextBox3 = new System.Windows.Forms.TextBox();
            this.RadioButton2 = new System.Windows.Forms.RadioButton();
            this.RadioButton1 = new System.Windows.Forms.RadioButton();
            this.Label3 = new System.Windows.Forms.Label();
            this.DateTimePicker1 = new System.Windows.Forms.DateTimePicker();
            this.Label4 = new System.Windows.Forms.Label();
            this.Label5 = new System.Windows.Forms.Label();
            this.Label1 = new System.Windows.Forms.Label();
            this.Button4 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            //TextBox1
            //
            this.TextBox1.Location = new System.Drawing.Point(124, 54);
            this.TextBox1.Name = "TextBox1";
            this.TextBox1.Size = new System.Drawing.Size(292, 21);
            this.TextBox1.TabIndex = 0;
            //
            //Button1
            //
            this.Button1.Location = new System.Drawing.Point(6, 261);
            this.Button1.Name = "Button1";
            this.Button1.Size = new System.Drawing.Size(90, 25);
            this.Button1.TabIndex = 5;
            this.Button1.Text = "Archive";
            //
            //TextBox2
            //
            this.TextBox2.Location = new System.Drawing.Point(124, 92);
            this.TextBox2.Name = "TextBox2";
            this.TextBox2.Size = new System.Drawing.Size(292, 21);
            this.TextBox2.TabIndex = 2;
            //
            //chkSoloAnalisi
            //
            this.chkSoloAnalisi.Location = new System.Drawing.Point(10, 136);
            this.chkSoloAnalisi.Name = "chkSoloAnalisi";
            this.chkSoloAnalisi.Size = new System.Drawing.Size(124, 26);
            this.chkSoloAnalisi.TabIndex = 3;
            this.chkSoloAnalisi.Text = "Analysis only";
            //
            //Button2
            //
            this.Button2.Location = new System.Drawing.Point(422, 51);
            this.Button2.Name = "Button2";
            this.Button2.Size = new System.Drawing.Size(58, 25);
            this.Button2.TabIndex = 1;
            this.Button2.Text = "Browse";
            //
            //CheckBox1
            //
            this.CheckBox1.Checked = true;
            this.CheckBox1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.CheckBox1.Location = new System.Drawing.Point(10, 168);
            this.CheckBox1.Name = "CheckBox1";
            this.CheckBox1.Size = new System.Drawing.Size(124, 26);
            this.CheckBox1.TabIndex = 4;
            this.CheckBox1.Text = "Use database";
            //
            //CheckBox2
            //
            this.CheckBox2.Checked = true;
            this.CheckBox2.CheckState = System.Windows.Forms.CheckState.Checked;
            this.CheckBox2.Enabled = false;
            this.CheckBox2.Location = new System.Drawing.Point(10, 229);
            this.CheckBox2.Name = "CheckBox2";
            this.CheckBox2.Size = new System.Drawing.Size(298, 26);
            this.CheckBox2.TabIndex = 9;
            this.CheckBox2.Text = "Protect archive root directory (NTFS)";
            //
            //CheckBox3
            //
            this.CheckBox3.Checked = true;
            this.CheckBox3.CheckState = System.Windows.Forms.CheckState.Checked;
            this.CheckBox3.Enabled = false;
            this.CheckBox3.Location = new System.Drawing.Point(10, 200);
            this.CheckBox3.Name = "CheckBox3";
            this.CheckBox3.Size = new System.Drawing.Size(298, 26);
            this.CheckBox3.TabIndex = 10;
            this.CheckBox3.Text = "Protect each shortcuts (NTFS)";
            //
            //Button3
            //
            this.Button3.Location = new System.Drawing.Point(422, 92);
            this.Button3.Name = "Button3";
            this.Button3.Size = new System.Drawing.Size(58, 24);
            this.Button3.TabIndex = 11;
            this.Button3.Text = "Browse";
            //
            //TextBox3
            //
            this.TextBox3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TextBox3.Location = new System.Drawing.Point(76, 315);
            this.TextBox3.Name = "TextBox3";
            this.TextBox3.Size = new System.Drawing.Size(42, 20);
            this.TextBox3.TabIndex = 13;
            this.TextBox3.Text = "1";
            this.TextBox3.WordWrap = false;
            //
            //RadioButton2
            //
            this.RadioButton2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RadioButton2.Location = new System.Drawing.Point(13, 316);
            this.RadioButton2.Name = "RadioButton2";
            this.RadioButton2.Size = new System.Drawing.Size(76, 26);
            this.RadioButton2.TabIndex = 1;
            this.RadioButton2.Text = "selected number of months";
            this.RadioButton2.Visible = false;
            //
            //RadioButton1
            //
            this.RadioButton1.Checked = true;
            this.RadioButton1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RadioButton1.Location = new System.Drawing.Point(124, 316);
            this.RadioButton1.Name = "RadioButton1";
            this.RadioButton1.Size = new System.Drawing.Size(62, 26);
            this.RadioButton1.TabIndex = 0;
            this.RadioButton1.TabStop = true;
            this.RadioButton1.Text = "selected date";
            this.RadioButton1.Visible = false;
            //
            //Label3
            //
            this.Label3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.Label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Label3.Location = new System.Drawing.Point(10, 338);
            this.Label3.Name = "Label3";
            this.Label3.Size = new System.Drawing.Size(470, 20);
            this.Label3.TabIndex = 14;
            this.Label3.Text = "$$";
            this.Label3.Visible = false;
            //
            //DateTimePicker1
            //
            this.DateTimePicker1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DateTimePicker1.Location = new System.Drawing.Point(195, 20);
            this.DateTimePicker1.Name = "DateTimePicker1";
            this.DateTimePicker1.Size = new System.Drawing.Size(285, 20);
            this.DateTimePicker1.TabIndex = 12;
            //
            //Label4
            //
            this.Label4.AutoSize = true;
            this.Label4.Location = new System.Drawing.Point(13, 25);
            this.Label4.Name = "Label4";
            this.Label4.Size = new System.Drawing.Size(167, 12);
            this.Label4.TabIndex = 15;
            this.Label4.Text = "Select the files older than";
            //
            //Label5
            //
            this.Label5.AutoSize = true;
            this.Label5.Location = new System.Drawing.Point(11, 57);
            this.Label5.Name = "Label5";
            this.Label5.Size = new System.Drawing.Size(71, 12);
            this.Label5.TabIndex = 15;
            this.Label5.Text = "Source Path";
            //
            //Label1
            //
            this.Label1.AutoSize = true;
            this.Label1.Location = new System.Drawing.Point(11, 92);
            this.Label1.Name = "Label1";
            this.Label1.Size = new System.Drawing.Size(101, 12);
            this.Label1.TabIndex = 15;
            this.Label1.Text = "Destination Path";
            //
            //Button4
            //
            this.Button4.Location = new System.Drawing.Point(390, 261);
            this.Button4.Name = "Button4";
            this.Button4.Size = new System.Drawing.Size(90, 25);
            this.Button4.TabIndex = 5;
            this.Button4.Text = "Help";
            //
            //Form1
            //
            this.AcceptButton = this.Button1;
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(485, 309);
            this.Controls.Add(this.Label1);
            this.Controls.Add(this.Label5);
            this.Controls.Add(this.Label4);
            this.Controls.Add(this.DateTimePicker1);
            this.Controls.Add(this.RadioButton1);
            this.Controls.Add(this.TextBox3);
            this.Controls.Add(this.Label3);
            this.Controls.Add(this.RadioButton2);
            this.Controls.Add(this.Button3);
            this.Controls.Add(this.CheckBox1);
            this.Controls.Add(this.Button2);
            this.Controls.Add(this.chkSoloAnalisi);
            this.Controls.Add(this.TextBox2);
            this.Controls.Add(this.Button4);
            this.Controls.Add(this.Button1);
            this.Controls.Add(this.TextBox1);
            this.Controls.Add(this.CheckBox2);
            this.Controls.Add(this.CheckBox3);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.Text = "Optimize Backup Files Tool";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion


        private void Initialize()
        {
            //initialize Database connection.
            c = new System.Data.OleDb.OleDbConnection();
            // The data source is a relative file name, so it resolves against the process's
            // current directory; Share Deny None places no sharing lock on the file.
            c.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;User ID=Admin;Data Source=ixlano.mdb;Mode=Share Deny None;";
            try {
                c.Open();
            } catch (Exception ex) {
                MessageBox.Show("Error opening DB connection.\r\n" + ex.Message);
            }
            cmd = new System.Data.OleDb.OleDbCommand();
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "cmdInsertHFiles";
            cmd.Connection = c;
            // OLE DB passes parameters by position rather than name, so the Add order of date,
            // size and full name must match the order the stored query declares them.
            cmd.Parameters.Add("ParamDate", System.Data.OleDb.OleDbType.Date);
            // Precision 19 with scale 0 means whole numbers only, up to 19 digits, so this
            // parameter holds any file size in bytes.
            System.Data.OleDb.OleDbParameter parameterSize = cmd.Parameters.Add("ParamSize", System.Data.OleDb.OleDbType.Decimal);
            parameterSize.Precision = 19;
            parameterSize.Scale = 0;
            cmd.Parameters.Add("ParamFullName", System.Data.OleDb.OleDbType.BSTR);
            try {
                // Preparing once lets each file reuse the same command with new values. If opening
                // failed above, preparing on the closed connection fails too and a second message
                // appears.
                cmd.Prepare();
            } catch (Exception ex) {
                MessageBox.Show("Error Preparing Command.\r\n" + ex.Message);
            }
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            RefreshView();
        }

        private void cmdBrowseSource_Click(System.Object sender, System.EventArgs e)
        {

            // Both Browse buttons share this dialog, and its SelectedPath becomes the next
            // starting folder. On Cancel the box keeps its text, but the summary is still
            // refreshed.
            if (FolderBrowserDialog1.ShowDialog() == DialogResult.OK) {
                TextBox1.Text = FolderBrowserDialog1.SelectedPath;
            }
            RefreshView();

        }

        private void cmdBrowseDestination_Click(System.Object sender, System.EventArgs e)
        {
            if (FolderBrowserDialog1.ShowDialog() == DialogResult.OK) {
                TextBox2.Text = FolderBrowserDialog1.SelectedPath;
            }
            RefreshView();
        }

        private void cmdExectue_Click(System.Object sender, System.EventArgs e)
        {
            // The default button is No, so pressing Enter in the confirmation cancels the run.
            if (MessageBox.Show("This process will archive with the option summarized below.\r\nDo you want to continue?\r\n\r\n" + getOptionsSummary(), "Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
                return;

            // The appended backslash makes FullName end in a separator. For example, "C:\data"
            // becomes "C:\data\", which ArchiveFile removes from each file path.
            start_path = new DirectoryInfo(TextBox1.Text + "\\");
            dest_path = new DirectoryInfo(TextBox2.Text + "\\");
            // The source must be given and already exist. Nothing is moved or recorded when it does
            // not. An empty box would otherwise name the drive root.
            if (string.IsNullOrWhiteSpace(TextBox1.Text) || !start_path.Exists) {
                MessageBox.Show("Source directory does not exist.\r\nPlease select a valid start directory.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Create also makes any missing parent folders of the destination root.
            if (!dest_path.Exists) {
                dest_path.Create();
            }

            // The walk runs on the UI thread, so the form does not respond until every folder has
            // been visited.
            DBErr = 0;
            ArchiveErr = 0;
            NavigatePath(start_path);
            MessageBox.Show("Completed.\r\nDatabase errors:" + DBErr + "\r\nArchive errors:" + ArchiveErr);

        }

        void NavigatePath(DirectoryInfo p)
        {
            // Files in a folder are handled before its subfolders, so the recursion depth matches
            // the folder depth.
            foreach (FileInfo fi in p.GetFiles()) {
                // Shortcuts, including those left by earlier runs, are neither archived nor
                // recorded.
                if (fi.Extension != ".lnk") {
                    // In analysis-only mode nothing is moved, but files are still recorded when
                    // the database box is checked.
                    if (!chkSoloAnalisi.Checked) {
                        ArchiveFile(fi);
                    }
                    if (CheckBox1.Checked) {
                        try {
                            // After ArchiveFile has moved a file, fi points at its new location,
                            // so the recorded path is the destination path. Files that were not
                            // moved record their source path. A failed insert is counted and the
                            // walk goes on.
                            cmd.Parameters["paramDate"].Value = fi.LastWriteTimeUtc;
                            cmd.Parameters["paramSize"].Value = fi.Length;
                            cmd.Parameters["paramFullname"].Value = fi.FullName;
                            cmd.ExecuteNonQuery();
                        } catch (Exception ex) {
                            DBErr += 1;
                        }
                    }
                }
            }

            foreach (DirectoryInfo path in p.GetDirectories()) {
                NavigatePath(path);
            }
        }

        void ArchiveFile(FileInfo fi)
        {
            DateTime limit;
            // The cutoff is recomputed for every file. In month mode, a box holding "3" gives now
            // minus three months, and text that is not numeric makes the conversion throw. The
            // date option starts checked and both radio buttons are hidden, so the picker's date
            // is the cutoff.
            if (RadioButton1.Checked)
                limit = DateTimePicker1.Value;
            else
                limit = System.DateTime.Now.AddMonths(0 - Conversions.ToInteger(TextBox3.Text));

            // Only files written strictly before the cutoff are moved, and the comparison uses
            // local time.
            if (DateTime.Compare(fi.LastWriteTime, limit) < 0) {
                string fp = fi.FullName;
                string tp = dest_path.FullName;
                // Example: the source root "C:\data\" is 8 characters, so "C:\data\sub\a.txt"
                // leaves "sub\a.txt". Appended to the destination root "D:\arch\", this gives
                // "D:\arch\sub\a.txt".
                fp = fp.Remove(0, start_path.FullName.Length);
                tp += fp;
                FileInfo f = new FileInfo(tp);
                DirectoryInfo d = new DirectoryInfo(f.DirectoryName);
                // Mirror folders are created only when a file moves into them, so source folders
                // with no old files get no copy.
                if (!d.Exists) {
                    d.Create();
                }
                try {
                    // A separate FileInfo keeps the old path, because MoveTo repoints fi to the
                    // destination.
                    FileInfo original = new FileInfo(fi.FullName);
                    fi.MoveTo(tp);
                    // The moved copy loses its read-only flag, while the shortcut left behind gets
                    // one.
                    fi.Attributes = fi.Attributes & ~FileAttributes.ReadOnly;
                    // If the shortcut step throws an IOException after the move succeeded, the
                    // file stays in the destination and the error is counted.
                    CreateShortCut(original, fi);
                } catch (IOException err) {
                    // A file that could not be moved or given its shortcut is counted, and the
                    // total appears in the completion message.
                    ArchiveErr += 1;
                }
            }
        }

        void CreateShortCut(FileInfo fi, FileInfo tfi)
        {
            // The shortcut takes the old full file name plus ".lnk", so "report.xls" leaves
            // "report.xls.lnk" in the same folder.
            m_Shortcut = new ShellShortcut(fi.DirectoryName + "\\" + fi.Name + ".lnk");
            m_Shortcut.Path = tfi.FullName;
            m_Shortcut.WorkingDirectory = tfi.DirectoryName;
            m_Shortcut.Description = "";
            m_Shortcut.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
            m_Shortcut.Save();
            // The parameter is reused to refer to the saved shortcut file, so the read-only flag
            // is set on the shortcut only after Save has written it.
            fi = new FileInfo(fi.DirectoryName + "\\" + fi.Name + ".lnk");
            fi.Attributes = fi.Attributes | FileAttributes.ReadOnly;
        }

        /// <summary>
        /// The same text appears in the confirmation box and in the summary label. It shows the raw
        /// box contents, and in month mode non-numeric text makes the conversion throw.
        /// </summary>
        string getOptionsSummary()
        {
            string s;
            s = "Archive starts from " + TextBox1.Text + ", select all files older than ";
            if (RadioButton1.Checked) {
                s += Strings.Format(DateTimePicker1.Value, "dd MMMM yyyy") + ", ";
            } else {
                s += Conversions.ToLong(TextBox3.Text) + " month/s and ";
            }
            s += "make them accessible from " + TextBox2.Text;
            return s;
        }

        /// <summary>
        /// The selected radio button decides which cutoff control can be edited, so only the active
        /// cutoff can be changed.
        /// </summary>
        void RefreshView()
        {
            if (RadioButton1.Checked) {
                DateTimePicker1.Enabled = true;
                TextBox3.Enabled = false;
            } else {
                DateTimePicker1.Enabled = false;
                TextBox3.Enabled = true;
            }
            Label3.Text = getOptionsSummary();
        }

        /// <summary>
        /// Switching options raises CheckedChanged on both radio buttons, one unchecking and one
        /// checking, so RefreshView runs twice.
        /// </summary>
        private void RadioButton1_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            RefreshView();
        }

        private void RadioButton2_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            RefreshView();
        }

        /// <summary>
        /// Validated fires when focus leaves the box, so the summary updates on leaving the field,
        /// not on each keystroke.
        /// </summary>
        private void TextBox3_Validated(System.Object sender, System.EventArgs e)
        {
            RefreshView();
        }

        private void DateTimePicker1_Validated(System.Object sender, System.EventArgs e)
        {
            RefreshView();
        }

        private void TextBox1_Validated(System.Object sender, System.EventArgs e)
        {
            RefreshView();
        }

        private void TextBox2_Validated(System.Object sender, System.EventArgs e)
        {
            RefreshView();
        }

        private void cmdHelp_Click(System.Object sender, System.EventArgs e)
        {
            // The help address is opened through explorer.exe, and the call returns without
            // waiting for it.
            Interaction.Shell("explorer.exe http://www.backup-tools.example", AppWinStyle.NormalFocus);
        }

    }
}
