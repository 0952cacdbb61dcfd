/*
 * Drives the desktop autobackup object with a ListView as its log and a backup time set a second
 * or two ahead, pumps window messages until two log lines appear, then checks the .bak file and
 * restores it over the database. The second test blocks the thread past the set time before
 * pumping, so the backup must still run once messages resume.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using dorvaRen.Cassini;
using Xunit;

namespace Tests
{
    /// <summary>The desktop program's auto backup and restore, through Windows sign-in to the database.</summary>
    [Collection("web")]
    public class BackupTests
    {
        readonly WebFixture web;
        public BackupTests(WebFixture web) { this.web = web; }

        [Fact]
        public void An_auto_backup_at_its_time_writes_the_file_and_a_restore_brings_back_the_data()
        {
            string folder = Path.Combine(web.DataFolder, "backup");
            var log = new ListView();
            var backup = new autobackup { LvLog = log, BackupPath = folder, BackupTime = DateTime.Now.AddSeconds(2).ToString("HH:mm:ss") };
            backup.start();
            // Waits at most 8 seconds and stops once the log has two lines; Application.DoEvents
            // lets queued window messages run on this thread between 50 ms sleeps.
            for (DateTime until = DateTime.Now.AddSeconds(8); DateTime.Now < until && log.Items.Count < 2; Thread.Sleep(50))
                Application.DoEvents();
            backup.stop();
            Assert.StartsWith("自动备份数据库成功", log.Items[1].SubItems[1].Text);
            string file = Directory.GetFiles(folder, "*自动备份.bak").Single();

            // A row added after the backup must be gone once the file is restored, which shows the
            // restore replaced the data.
            web.Exec("insert into unitbase (全称) values ('备份之后')");
            Assert.True(autobackup.ReplaceDataBase("rjkdatabase", file));
            Assert.Equal(0, (int)web.Scalar("select count(*) from unitbase where 全称='备份之后'"));
        }

        [Fact]
        public void A_backup_time_passed_while_the_form_was_busy_is_run_on_the_next_tick()
        {
            string folder = Path.Combine(web.DataFolder, "late");
            var log = new ListView();
            var backup = new autobackup { LvLog = log, BackupPath = folder, BackupTime = DateTime.Now.AddSeconds(1).ToString("HH:mm:ss") };
            backup.start();
            // Blocks for 2.5 seconds with no messages handled, so the backup time, 1 second ahead,
            // has already passed when pumping starts.
            Thread.Sleep(2500);
            for (DateTime until = DateTime.Now.AddSeconds(4); DateTime.Now < until && log.Items.Count < 2; Thread.Sleep(50))
                Application.DoEvents();
            backup.stop();
            Assert.StartsWith("自动备份数据库成功", log.Items[1].SubItems[1].Text);
            Assert.Single(Directory.GetFiles(folder, "*自动备份.bak"));
        }
    }
}
