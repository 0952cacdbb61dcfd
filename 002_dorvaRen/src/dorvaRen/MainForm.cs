/*
 * Hosts the web application in a desktop window. The constructor builds the controls, makes
 * server.ini if it is absent, loads it and shows its values; OnLoad then starts the Cassini server
 * on the configured port and the automatic backup. The buttons save or reset the settings, start
 * and stop the backup, and restore the database from a .bak file. Closing stops the server and can
 * write the log to a file. The shared state is ini: control values reach it only on save, and the
 * backup takes its time and path from it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using dorvaRen.Cassini;

namespace dorvaRen
{
    /// <summary>
    /// The program's window: serves the web application, shows and saves the settings of server.ini,
    /// runs the automatic database backup and restores the database, logging every event into lvLog.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// The database name passed to the restore.
        /// </summary>
        private const string DataBaseName = "rjkdatabase";
        /// <summary>
        /// The current user's Run key; a value under it starts the program at logon.
        /// </summary>
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        private readonly appINI ini = new appINI();
        private readonly autobackup backup = new autobackup();
        /// <summary>
        /// The web root from the command line, or null or empty to search for one.
        /// </summary>
        private readonly string webRootArgument;
        /// <summary>
        /// Stays null if no web root is found or the server fails to start.
        /// </summary>
        private global::Cassini.Server server;

        private ListView lvLog;
        private CheckBox chkAutoBackup, chkStartWithWindows, chkStartsMin, chkSaveLogout;
        private ComboBox cboBackupType;
        private TextBox txtBackupTime, txtBackupPath, txtLogPath;
        private NumericUpDown numPort;

        public MainForm(string webRoot)
        {
            webRootArgument = webRoot;
            BuildControls();
            // autobackup logs into the same list, so its events mix with the form's own.
            backup.LvLog = lvLog;
            // appINI.Exists looks for "<folder>\server.ini", a name that only MONO_IOMAP=all finds where '\' is no separator.
            if (!ini.Exists() && !File.Exists(Path.Combine(Application.StartupPath, "server.ini")))
            {
                // A fresh file is created before reading, so ReadAll has something to load.
                ini.Create();
                Log("已创建配置文件 server.ini");
            }
            try
            {
                // A read failure is logged, and the form opens with whatever values ini holds.
                ini.ReadAll();
            }
            catch (Exception ex)
            {
                Log("读取配置文件出错：" + ex.Message);
            }
            ShowSettings();
            if (ini.StartsMin)
                WindowState = FormWindowState.Minimized;
        }

        protected override void OnLoad(EventArgs e)
        {
            // The server and the backup start here, after the window handle exists, so their log
            // calls from other threads can be marshalled.
            base.OnLoad(e);
            StartServer();
            backup.BackupTime = ini.BackupTime;
            backup.BackupPath = ini.BackupPath;
            if (ini.AutoBackup)
                backup.start();
        }

        private void StartServer()
        {
            string root = FindWebRoot();
            if (root == null)
            {
                Log("找不到网站目录 001_part/src");
                return;
            }
            try
            {
                // Serves root at virtual path "/" on ini.Port; the title shows the port the server
                // reports after Start.
                server = new global::Cassini.Server(ini.Port, "/", root, true);
                server.Log += Log;
                server.Start();
                Text = "dorvaRen - http://localhost:" + server.Port + "/";
            }
            catch (Exception ex)
            {
                // A busy port or a bad root leaves server null and the window open, with the cause
                // logged.
                Log("Web服务启动失败（端口 " + ini.Port + "）：" + ex.Message);
            }
        }

        // The argument if given; else 001_part/src in the program's folder or one of the folders above it.
        private string FindWebRoot()
        {
            // A given argument wins, even if that folder does not exist.
            if (!string.IsNullOrEmpty(webRootArgument))
                return Path.GetFullPath(webRootArgument);
            // Walks from the program folder up to the drive root; the first 001_part/src found is
            // used.
            for (DirectoryInfo dir = new DirectoryInfo(Application.StartupPath); dir != null; dir = dir.Parent)
            {
                string candidate = Path.Combine(Path.Combine(dir.FullName, "001_part"), "src");
                if (Directory.Exists(candidate))
                    return candidate;
            }
            return null;
        }

        /// <summary>Adds an event at the top of lvLog (newest first, as autobackup does); any thread may call it.</summary>
        public void Log(string text)
        {
            // From another thread, once the handle exists, the call is re-posted to the UI thread
            // with BeginInvoke.
            if (InvokeRequired && IsHandleCreated)
            {
                BeginInvoke(new Action<string>(Log), text);
                return;
            }
            ListViewItem item = new ListViewItem(DateTime.Now.ToString());
            item.SubItems.Add(text);
            // Index 0 keeps the newest event on top.
            lvLog.Items.Insert(0, item);
        }

        private void ShowSettings()
        {
            chkAutoBackup.Checked = ini.AutoBackup;
            cboBackupType.Text = ini.BackupType;
            txtBackupTime.Text = ini.BackupTime;
            txtBackupPath.Text = ini.BackupPath;
            // Clamped to 1–65535 because NumericUpDown throws when Value is set outside its range.
            numPort.Value = Math.Max(numPort.Minimum, Math.Min(numPort.Maximum, ini.Port));
            chkStartWithWindows.Checked = ini.StartWithWindows;
            chkStartsMin.Checked = ini.StartsMin;
            chkSaveLogout.Checked = ini.SaveLogout;
            txtLogPath.Text = ini.LogPath;
        }

        private void SaveSettings(object sender, EventArgs e)
        {
            ini.AutoBackup = chkAutoBackup.Checked;
            ini.BackupType = cboBackupType.Text;
            // Text fields are trimmed before they are stored.
            ini.BackupTime = txtBackupTime.Text.Trim();
            ini.BackupPath = txtBackupPath.Text.Trim();
            ini.Port = (int) numPort.Value;
            ini.StartWithWindows = chkStartWithWindows.Checked;
            ini.StartsMin = chkStartsMin.Checked;
            ini.SaveLogout = chkSaveLogout.Checked;
            ini.LogPath = txtLogPath.Text.Trim();
            // ini.Save reports success or failure; the running server keeps its port, so a new
            // port only takes effect after a restart.
            Log(ini.Save() ? "设置已保存（端口更改在重新启动后生效）" : "设置保存失败");
            // The backup gets the new time and path at once.
            backup.BackupTime = ini.BackupTime;
            backup.BackupPath = ini.BackupPath;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey))
                {
                    if (ini.StartWithWindows)
                        key.SetValue("dorvaRen", "\"" + Application.ExecutablePath + "\"");
                    else
                        key.DeleteValue("dorvaRen", false);
                }
            }
            catch (Exception ex)
            {
                Log("开机启动设置失败：" + ex.Message);
            }
        }

        private void ResetSettings(object sender, EventArgs e)
        {
            // Only ini and the controls change; nothing is written until SaveSettings runs.
            ini.Reset();
            ShowSettings();
            Log("已恢复默认设置（保存后生效）");
        }

        private void StartBackup(object sender, EventArgs e)
        {
            // Uses the saved ini values, not unsaved edits in the text boxes.
            backup.BackupTime = ini.BackupTime;
            backup.BackupPath = ini.BackupPath;
            backup.start();
        }

        private void StopBackup(object sender, EventArgs e)
        {
            backup.stop();
        }

        private void RestoreDataBase(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "数据库备份 (*.bak)|*.bak|所有文件 (*.*)|*.*";
                // Opens in the backup folder when that folder exists.
                if (Directory.Exists(ini.BackupPath))
                    dialog.InitialDirectory = ini.BackupPath;
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                // Restoring overwrites the current data, so it needs an explicit Yes.
                if (MessageBox.Show(this, "用 " + dialog.FileName + " 还原数据库？当前数据将被覆盖。", "还原数据库",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    return;
                try
                {
                    // ReplaceDataBase reports failures as an ApplicationException whose inner
                    // exception holds the cause; both are shown in the log and in a message box.
                    autobackup.ReplaceDataBase(DataBaseName, dialog.FileName);
                    Log("还原数据库成功，备份文件：" + dialog.FileName);
                }
                catch (ApplicationException ex)
                {
                    string cause = ex.InnerException != null ? ex.InnerException.Message : "";
                    Log(ex.Message + "：" + cause);
                    MessageBox.Show(this, ex.Message + "\n" + cause, "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Null when the server never started.
            if (server != null)
                server.Stop();
            if (ini.SaveLogout)
                SaveLog();
            base.OnFormClosing(e);
        }

        // Writes the log, oldest event first, to LogPath\yyyy-MM-dd HH_mm_ss.log.
        private void SaveLog()
        {
            try
            {
                Directory.CreateDirectory(ini.LogPath);
                StringBuilder text = new StringBuilder();
                // Walks from the bottom up because the newest events are on top, so the file lists
                // the oldest first; each line is time, tab, event.
                for (int i = lvLog.Items.Count - 1; i >= 0; i--)
                {
                    ListViewItem item = lvLog.Items[i];
                    text.Append(item.Text).Append('\t').Append(item.SubItems.Count > 1 ? item.SubItems[1].Text : "").Append("\r\n");
                }
                // Colons are not allowed in Windows file names, hence HH_mm_ss.
                string file = Path.Combine(ini.LogPath, DateTime.Now.ToString("yyyy-MM-dd HH_mm_ss") + ".log");
                File.WriteAllText(file, text.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                // A failure only shows a message, and closing goes on.
                MessageBox.Show(this, "保存日志失败：" + ex.Message, "提示");
            }
        }

        private void BuildControls()
        {
            Text = "dorvaRen";
            ClientSize = new Size(820, 520);
            StartPosition = FormStartPosition.CenterScreen;

            Panel top = new Panel { Dock = DockStyle.Top, Height = 125 };
            chkAutoBackup = new CheckBox { Text = "自动备份", Location = new Point(10, 10), AutoSize = true };
            cboBackupType = new ComboBox { Location = new Point(170, 8), Width = 70, DropDownStyle = ComboBoxStyle.DropDownList };
            // "day" is the only backup type offered.
            cboBackupType.Items.Add("day");
            txtBackupTime = new TextBox { Location = new Point(325, 8), Width = 80 };
            txtBackupPath = new TextBox { Location = new Point(490, 8), Width = 310 };
            numPort = new NumericUpDown { Location = new Point(50, 44), Width = 70, Minimum = 1, Maximum = 65535 };
            chkStartWithWindows = new CheckBox { Text = "开机启动", Location = new Point(135, 45), AutoSize = true };
            chkStartsMin = new CheckBox { Text = "启动时最小化", Location = new Point(235, 45), AutoSize = true };
            chkSaveLogout = new CheckBox { Text = "退出时保存日志", Location = new Point(360, 45), AutoSize = true };
            txtLogPath = new TextBox { Location = new Point(560, 43), Width = 240 };
            top.Controls.AddRange(new Control[] {
                chkAutoBackup, Label("备份方式", 105, 11), cboBackupType, Label("备份时间", 260, 11), txtBackupTime,
                Label("备份路径", 425, 11), txtBackupPath, Label("端口", 10, 47), numPort, chkStartWithWindows,
                chkStartsMin, chkSaveLogout, Label("日志路径", 495, 47), txtLogPath,
                Button("保存设置", 10, SaveSettings), Button("恢复默认", 120, ResetSettings),
                Button("启动自动备份", 230, StartBackup), Button("停止自动备份", 340, StopBackup),
                Button("还原数据库", 450, RestoreDataBase)
            });

            lvLog = new ListView { Name = "lvLog", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, GridLines = true };
            lvLog.Columns.Add("时间", 160);
            lvLog.Columns.Add("事件", 640);

            // lvLog is added before the top panel, so its Fill docking takes only the space the
            // panel leaves.
            Controls.Add(lvLog);
            Controls.Add(top);
        }

        private static Label Label(string text, int x, int y)
        {
            return new Label { Text = text, Location = new Point(x, y), AutoSize = true };
        }

        private static Button Button(string text, int x, EventHandler click)
        {
            // All buttons sit on one row at y 82 and are 100 wide; BuildControls places them 110
            // apart.
            Button button = new Button { Text = text, Location = new Point(x, 82), Width = 100, Height = 28 };
            button.Click += click;
            return button;
        }
    }
}
