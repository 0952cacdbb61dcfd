/*
 * Calls the static conn helpers directly against the fixture's database: reading the seeded config
 * row with its column types, writing a log row, and a rolled-back transaction followed by failing
 * statements.
 */
using System;
using System.Data.SqlClient;
using Xunit;
using 进销存高级版;

namespace Tests
{
    /// <summary>The app's own conn class against the database the program starts with.</summary>
    [Collection("web")]
    public class DatabaseTests
    {
        readonly WebFixture web;
        public DatabaseTests(WebFixture web) { this.web = web; }

        [Fact]
        public void The_seeded_config_row_reads_with_its_casts()
        {
            var config = conn.ExDataTable("select * from config").Rows[0];
            // The direct casts fail unless the columns come back as bool and string, so the column
            // types are checked as well.
            Assert.False((bool)config["登录验证码"]);
            Assert.False(string.IsNullOrEmpty((string)config["公司名称"]));
            Assert.True((int)conn.ExecuteScalarSQL("select count(*) from users") >= 1);
        }

        [Fact]
        public void WriteLog_inserts_a_row_with_its_time()
        {
            conn.WriteLog(new LoginUser { Username = "日志测试", IP = "127.0.0.1" }, "写日志");
            var row = conn.ExDataTable("select * from log where 用户='日志测试'").Rows[0];
            Assert.Equal("写日志", row["操作内容"]);
            Assert.True(((DateTime)row["操作时间"]) > DateTime.Now.AddDays(-1));
        }

        [Fact]
        public void A_transaction_that_rolls_back_leaves_nothing_and_bad_sql_throws()
        {
            // The insert runs inside a transaction that is rolled back before the connection is
            // disposed, so the count below must be 0.
            using (SqlConnection connection = conn.GetConnection())
            {
                connection.Open();
                SqlTransaction transaction = connection.BeginTransaction();
                new SqlCommand("insert into unitbase (全称) values ('回滚单位')", connection, transaction).ExecuteNonQuery();
                transaction.Rollback();
            }
            Assert.Equal(0, (int)conn.ExecuteScalarSQL("select count(*) from unitbase where 全称='回滚单位'"));
            // The two helpers fail differently: ExecuteSQL returns -1 on bad SQL, while
            // ExDataTable throws.
            Assert.Equal(-1, conn.ExecuteSQL("update no_such_table set a=1"));
            Assert.ThrowsAny<Exception>(() => conn.ExDataTable("select * from no_such_table"));
        }
    }
}
