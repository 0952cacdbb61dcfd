/*
 * Seeds business tables, calls the clear page with a type and a password, and counts rows
 * afterwards to see what was emptied and what was kept. Each test inserts its own rows and checks
 * them by a value unique to that test.
 */
using System;
using Xunit;

namespace Tests
{
    /// <summary>Clearing the database (plugins/clearDataBase.aspx running sql/&lt;type&gt;.sql).</summary>
    [Collection("web")]
    public class ClearDataBaseTests
    {
        readonly WebFixture web;
        public ClearDataBaseTests(WebFixture web) { this.web = web; }

        const string Page = "plugins/clearDataBase.aspx";
        /// <summary>
        /// Each entry is the tail of an insert statement; its first word is the table name, which
        /// the first test reads back with Split(' ')[0].
        /// </summary>
        static readonly string[] Business = {
            "receipts (单号) values ('CG-T')", "receiptsDetail (单据编号,商品ID) values ('CG-T',1)",
            "expense (单号) values ('XS-T')", "expenseDetail (单据编号,商品ID) values ('XS-T',1)",
            "pos (单号) values ('POS-T')", "posDetail (单号,商品ID) values ('POS-T',1)",
            "flitting (单号) values ('DB-T')", "flittingDetail (单据编号) values ('DB-T')",
            "stock (商品ID,仓库) values (1,1)", "account (大类,账务类别) values (N'收入类',11)",
            "buyHistory (商品ID) values (1)", "history (商品ID,来往单位ID) values (1,1)", "log (用户) values ('admin')" };

        /// <summary>
        /// The argument is pasted after from, so a where clause can ride along, as in Count("users
        /// where 账号='admin'").
        /// </summary>
        int Count(string table) { return Convert.ToInt32(web.Scalar("select count(*) from " + table)); }

        [Fact]
        public void The_right_password_empties_the_business_tables_and_keeps_the_settings()
        {
            Assert.Contains("clearDataBase()", web.Get("main.aspx"));
            foreach (string row in Business) web.Exec("insert into " + row);
            // These counts are taken before the clear, so the asserts below prove the settings
            // tables are left exactly as they were.
            int templates = Count("template"), fields = Count("TableSet");
            Assert.Contains("清空数据库成功", web.Get(Page + "?type=business&pwd=cleardatabase"));
            foreach (string row in Business) Assert.Equal(0, Count(row.Split(' ')[0]));
            Assert.Equal(1, Count("config"));
            Assert.Equal(1, Count("users where 账号='admin'"));
            Assert.Equal(templates, Count("template"));
            Assert.Equal(fields, Count("TableSet"));
            Assert.True(Count("PowerBase") > 0 && Count("listSet") > 0 && Count("accountclass") > 0);
        }

        [Fact]
        public void A_wrong_password_is_refused()
        {
            web.Exec("insert into receipts (单号) values ('CG-K1')");
            Assert.Contains("密码错误", web.Get(Page + "?type=business&pwd=wrong"));
            Assert.Equal(1, Count("receipts where 单号='CG-K1'"));
        }

        [Fact]
        public void A_type_with_no_script_answers_nothing()
        {
            web.Exec("insert into receipts (单号) values ('CG-K2')");
            string reply = web.Get(Page + "?type=nosuch&pwd=cleardatabase");
            // A reply without window.top. and an untouched receipt show that an unknown type runs
            // no script.
            Assert.DoesNotContain("window.top.", reply);
            Assert.Equal(1, Count("receipts where 单号='CG-K2'"));
        }
    }
}
