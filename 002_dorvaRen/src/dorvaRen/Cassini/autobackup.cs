/*
 * Runs a daily SQL Server database backup on a WinForms timer and logs start, stop and each result
 * into a ListView, newest first. start arms the timer. Each tick checks whether backupTime fell
 * between the previous tick and now, and on a match it prepares the folder and calls
 * BackupDataBase. BackupDataBase and ReplaceDataBase first launch a service start command, then
 * run BACKUP or RESTORE against the local SQLExpress instance with Windows authentication. LvLog
 * must be set before start, stop or any tick, because each of them inserts a log row.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Data.SqlClient;
using System.Diagnostics;

namespace dorvaRen.Cassini
{
    class autobackup
    {
        /// <summary>
        /// The System.Windows.Forms timer raises Tick on the UI thread, so the handler can touch
        /// lvLog and show message boxes directly.
        /// </summary>
        private Timer timer = new Timer();
        private string backupTime = "12:00:00";
        private string backupPath = "C:\\";
        /// <summary>
        /// Time of the previous tick, or of start. The window from it to the current tick decides
        /// whether a backup is due.
        /// </summary>
        private DateTime lastTick;
        public string BackupTime
        {
            get { return backupTime; }
            set { backupTime = value; }
        }

        public string BackupPath
        {
            get { return backupPath; }
            set { backupPath = value; }
        }
        
        private ListView lvLog;
        public ListView LvLog
        {
            set { lvLog = value; }
        }

        public autobackup()
        {
         
        }
        /// <summary>
        /// 自动备份停止
        /// </summary>
        public void stop()
        {
            timer.Stop();
            ListViewItem item = new ListViewItem();
            item.Text = DateTime.Now.ToString();
            item.SubItems.Add("自动备份停止");
            lvLog.Items.Insert(0,item);
        }
        /// <summary>
        /// 自动备份启动
        /// </summary>
        public void start()
        {
            autoBackupTimer();
            ListViewItem item = new ListViewItem();
            item.Text = DateTime.Now.ToString();
            item.SubItems.Add("自动备份启动,备份时间："+backupTime);
            lvLog.Items.Insert(0,item);
        }
        #region 数据库备份操作
        /// <summary>
        /// 计时器
        /// </summary>
        private void autoBackupTimer()
        {
            // A 1000 ms interval checks the clock about once a second; a backup time passed while stopped is not caught up.
            lastTick = DateTime.Now;
            timer.Interval = 1000;
            timer.Enabled = true;
            // Removing the handler before adding it keeps just one handler attached when start is
            // called again, so each due time gives one backup.
            timer.Tick -= new System.EventHandler(autoBackupDatabase);
            timer.Tick += new System.EventHandler(autoBackupDatabase);
            timer.Start();
        }
        /// <summary>
        /// 自动备份数据库
        /// </summary>
        private void autoBackupDatabase(Object sender, System.EventArgs eventArgs)
        {
            // TryParseExact gives today's date at backupTime; if that is still ahead of now,
            // yesterday's time is compared instead. Example: backupTime "12:00:00", last tick
            // 11:59:59.6, this tick 12:00:00.5. The due time is at or before now and after last,
            // so a backup runs. The next tick has last = 12:00:00.5 and skips.
            DateTime now = System.DateTime.Now, last = lastTick, due;
            lastTick = now;
            // The backup runs on the first tick at or after backupTime, so a late tick or a busy form
            // does not lose the day's backup. The value must be in "HH:mm:ss" form, such as
            // "02:30:00"; "2:30:00" never matches.
            if (DateTime.TryParseExact(backupTime, "HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out due)
                && (due <= now ? due : due.AddDays(-1)) > last)
            {
                // A failed directory creation only shows a message; the backup is still tried and
                // its failure is logged below.
                if (!Directory.Exists(backupPath))
                {
                    try
                    {
                        Directory.CreateDirectory(backupPath);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("创建目录出错,请检查目录设置!");
                    }

                }
                // The separator is added to the field itself, so later ticks reuse the adjusted
                // path.
                if (!backupPath.EndsWith("\\"))
                {
                    backupPath = backupPath + "\\";
                }
                // The time is written with underscores because colons are not allowed in Windows
                // file names.
                string path = backupPath+DateTime.Now.ToString("yyyy-MM-dd HH_mm_ss") + "自动备份.bak";

                ListViewItem item = new ListViewItem();
                item.Text = DateTime.Now.ToString();
                // On failure, BackupDataBase has already shown its own error dialog before this
                // log row is added.
                if (autobackup.BackupDataBase("rjkdatabase", path))
                {
                    item.SubItems.Add("自动备份数据库成功，文件所在：" + path);
                }
                else
                {
                    item.SubItems.Add("自动备份数据库失败");
                }
                lvLog.Items.Insert(0,item);
               
            }
        }
        #endregion

        #region 数据库操作
        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        static string ConnectionString = "integrated security=SSPI;data source=\".\\SQLExpress\";";

        /// <summary>
        /// 备份指定数据库
        /// </summary>
        /// <param name="DbName">数据库名字</param>
        /// <param name="BackupPath_name">备份的文件路径及文件名</param>
        public static bool BackupDataBase(string DbName, string BackupPath_name)
        {
            bool isbackup = false;

            // Process.Start returns without waiting, so the service start may still be running
            // when the connection opens.
            StartSqlServer();
            try
            {
                SqlConnection Con = new SqlConnection(ConnectionString);
                Con.Open();
                // The database name cannot be passed as a parameter in BACKUP, so it is
                // bracket-quoted; the file path goes in @path, and null becomes an empty string.
                string sql = "use master;backup database " + QuoteName(DbName) + " to disk = @path";
                SqlCommand cmd = new SqlCommand(sql, Con);
                cmd.Parameters.AddWithValue("@path", BackupPath_name ?? string.Empty);
                cmd.ExecuteNonQuery();
                Con.Close();
                isbackup = true;
            }
            catch (Exception)
            {
                // Every failure, whether connecting or in SQL, is shown in a dialog and turned
                // into false; this method does not throw.
                MessageBox.Show("备份数据库失败！请修改备份路径", "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return isbackup;
        }
    
        /// <summary>
        /// 还原指定数据库
        /// </summary>
        /// <param name="DBName">数据库名称</param>
        /// <param name="BackupPath_name">还原的数据库备份路径及文件名</param>
        /// <returns>True 还原成功 False 还原失败</returns>
        public static bool ReplaceDataBase(string DBName, string BackupPath_name)
        {
            bool isReplace = false;
            StartSqlServer();
            try
            {
                SqlConnection Con = new SqlConnection(ConnectionString);
                Con.Open();
                // Setting the database offline with ROLLBACK IMMEDIATE ends other sessions on it,
                // so RESTORE WITH REPLACE can overwrite it.
                string sql = "use master;ALTER DATABASE " + QuoteName(DBName) + " SET OFFLINE WITH ROLLBACK IMMEDIATE;restore database "
                                + QuoteName(DBName) + " From disk = @path with replace;";
                SqlCommand cmd = new SqlCommand(sql, Con);
                cmd.Parameters.AddWithValue("@path", BackupPath_name ?? string.Empty);
                cmd.ExecuteNonQuery();
                Con.Close();
                isReplace = true;

            }
            catch (Exception ex)
            {
                // Unlike BackupDataBase, failures are wrapped and rethrown, so this method either
                // returns true or throws.
                throw new ApplicationException("还原数据库失败", ex);
            }

            return isReplace;
        }

        private static string QuoteName(string name)
        {
            // Closing brackets are doubled so the name stays one identifier: "a]b" becomes
            // "[a]]b]", and null becomes "[]".
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// 启动SQLSERVER
        /// </summary>
        private static void StartSqlServer()
       {
          // Runs "net start mssqlserver" with no window. The exit code is not read, so callers go
          // on whatever the outcome.
          ProcessStartInfo startInfo = new ProcessStartInfo("net.exe", " start mssqlserver"); 
             startInfo.CreateNoWindow = true; 
             startInfo.WindowStyle = ProcessWindowStyle.Hidden; 
             Process.Start(startInfo); 
        }
        #endregion
    }
}
