/*
 * Keeps the server's settings in fields with defaults: backup schedule and folder, port, startup,
 * logging and log folder. It maps them to keys in the "DataBase" and "Other" sections of
 * server.ini, which sits in the executable's folder, through INIClass. The constructor fixes the
 * file path. Exists checks for the file, Create writes a first set of values, ReadAll loads every
 * key into the fields, and Save writes the fields back. Reset restores the defaults in memory
 * only. The section and key strings must be the same in Create, Save and ReadAll, because they are
 * the lookup keys.
 */
using System;

using System.Windows.Forms;
using System.IO;

namespace dorvaRen.Cassini
{
    /// <summary>
    /// ini文件操作类
    /// </summary>
    class appINI
    {
        /// <summary>
        /// Bound to thisFile in the constructor; every Read and Write call goes through it.
        /// </summary>
        private INIClass thisINI;

        /// <summary>
        /// Field initializers run before the constructor, so appPath is set by the time the file
        /// path is built.
        /// </summary>
        private string appPath = Application.StartupPath;
        private string fileName = "server.ini";
        private string thisFile = string.Empty;

        private bool autobackup;

        public bool AutoBackup
        {
            get { return autobackup; }
            set { autobackup = value; }
        }
        private string backupType = "day";

        public string BackupType
        {
            get { return backupType; }
            set { backupType = value; }
        }
        private string backupTime = "12:00:00";

        public string BackupTime
        {
            get { return backupTime; }
            set { backupTime = value; }
        }
        private string backupPath = @"d:\backup";

        public string BackupPath
        {
            get { return backupPath; }
            set { backupPath = value; }
        }

        private int port = 80;

        public int Port
        {
            get { return port; }
            set { port = value; }
        }
        private bool startWithWindows = true;

        public bool StartWithWindows
        {
            get { return startWithWindows; }
            set { startWithWindows = value; }
        }
        private bool startsMin = true;

        public bool StartsMin
        {
            get { return startsMin; }
            set { startsMin = value; }
        }
        private bool saveLogout = true;

        public bool SaveLogout
        {
            get { return saveLogout; }
            set { saveLogout = value; }
        }
        
        private string logPath = @"d:\log";

        public string LogPath
        {
            get { return logPath; }
            set { logPath = value; }
        }
        public appINI()
        {
            // Joins with exactly one backslash whether or not StartupPath already ends in one; for
            // example "C:\app" gives "C:\app\server.ini".
            if (appPath.EndsWith("\\"))
            {
                thisFile = appPath + fileName;
            }
            else
            {
                thisFile = appPath + "\\" + fileName;
            }
            thisINI = new INIClass(thisFile);
        }
        /// <summary>
        /// ini文件是否存在
        /// </summary>
        public bool Exists()
        {
            // Only checks that the file is there, not that it holds the expected keys.
            if (File.Exists(thisFile))
            {
                return true;
            }
            return false;

        }
        /// <summary>
        /// 创建ini文件
        /// </summary>
        public void Create()
        {
            // Writes fixed text, not the current fields, so values changed on this object before
            // Create are not stored.
            thisINI.IniWriteValue("DataBase", "AutoBackup", "true");
            thisINI.IniWriteValue("DataBase", "BackupType", "day");
            thisINI.IniWriteValue("DataBase", "BackupTime", "12:00:00");
            thisINI.IniWriteValue("DataBase", "BackupPath", @"d:\backup");
            thisINI.IniWriteValue("Other", "Port", "80");
            thisINI.IniWriteValue("Other", "Start With Windows", "true");
            thisINI.IniWriteValue("Other", "Starts minimized", "true");
            thisINI.IniWriteValue("Other", "Save Log out", "true");
            thisINI.IniWriteValue("Other", "LogPath", @"d:\Log");
        }
        /// <summary>
        /// 获取ini文件里的值
        /// </summary>
        /// <param name="section">节点</param>
        /// <param name="key">键</param>
        /// <returns>返回值</returns>
        public string Read(string section, string key)
        {
            return thisINI.IniReadValue(section, key);
        }
        /// <summary>
        /// 写入ini文件中的值
        /// </summary>
        public void Write(string section, string key, string value)
        {
            thisINI.IniWriteValue(section, key, value);
        }
        public void Reset()
        {
            // Changes only the fields; the file keeps its old values until Save is called.
            this.autobackup =false;
            backupType = "day";
            backupTime = "12:00:00";
            backupPath = @"d:\backup";
            port =80;
            startWithWindows =true;
            startsMin =true;
            saveLogout =true;
            logPath = @"d:\log";
        }
        /// <summary>
        /// 写入ini文件信息
        /// </summary>
        public bool Save()
        {
            // Any exception from a write is caught and reported as false; keys written before the
            // failure stay in the file.
            try
            {
                // bool.ToString gives "True" or "False", which Convert.ToBoolean in ReadAll
                // accepts because it ignores case.
                Write("DataBase", "AutoBackup", this.autobackup.ToString());
                Write("DataBase", "BackupType", backupType);
                Write("DataBase", "BackupTime", backupTime);
                Write("DataBase", "BackupPath", backupPath);
                Write("Other", "Port", port.ToString());
                Write("Other", "Start With Windows", startWithWindows.ToString());
                Write("Other", "Starts minimized", startsMin.ToString());
                Write("Other", "Save Log out", saveLogout.ToString());
                Write("Other", "LogPath", logPath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// 读取ini文件信息
        /// </summary>
        public void ReadAll()
        {
            // Convert.ToBoolean throws a FormatException on text other than true or false. ReadAll
            // then stops, and the fields read before that point are already updated.
            this.autobackup = Convert.ToBoolean(Read("DataBase", "AutoBackup"));
            backupType = Read("DataBase", "BackupType");
            backupTime = Read("DataBase", "BackupTime");
            backupPath = Read("DataBase", "BackupPath");
            // Text that is not an integer throws here; numbers are taken without any range check.
            port = Convert.ToInt32(Read("Other", "Port"));
            startWithWindows = Convert.ToBoolean(Read("Other", "Start With Windows"));
            startsMin = Convert.ToBoolean(Read("Other", "Starts minimized"));
            saveLogout = Convert.ToBoolean(Read("Other", "Save Log out"));
            logPath = Read("Other", "LogPath");
        }
    }
}
