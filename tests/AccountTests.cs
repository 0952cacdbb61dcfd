/*
 * Runs the accounting pages against the shared web fixture and checks both the returned HTML and
 * the database rows behind it. Each test tags its rows with a fresh random suffix from U, so list
 * filters and SQL lookups match only rows the test made itself. The helpers insert banks and
 * account entries straight into tables, then drive the pages by GET or postback and compare
 * balances with Num. Tests that change shared settings such as config flags, TableSet visibility,
 * default banks or default templates put them back in finally blocks, because later tests read the
 * same database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using Xunit;

namespace Tests
{
    /// <summary>Accounts, account classes, receivables, print templates, the daily report and the account export.</summary>
    [Collection("web")]
    public class AccountTests
    {
        readonly WebFixture web;
        public AccountTests(WebFixture web) { this.web = web; }

        /// <summary>
        /// The first 8 hex digits of a new Guid give a tag that is, in practice, unique to this
        /// test run, so LIKE-style filters on remarks or names find only this test's rows.
        /// </summary>
        static string U() { return Guid.NewGuid().ToString("N").Substring(0, 8); }
        double Num(string sql) { return Convert.ToDouble(web.Scalar(sql)); }
        /// <summary>
        /// Every bank starts at 1000, which is the base that the balance assertions below add to
        /// and subtract from.
        /// </summary>
        int Bank(string name) { return web.Insert("bank", "全称,金额", "'" + name + "',1000"); }
        int Entry(int cls, int bank, double m, string note, int state = 0, string no = "", int debt = 0, string day = "2003-03-08")
        {
            // The sign of m picks 大类: a positive amount stores 收入类 and zero or a negative one
            // stores 支出类, so callers pass the signed amount rather than choosing the kind. The
            // time is always 10:00:00 on the given day.
            return web.Insert("account", "大类,账务类别,银行账户,操作时间,金额,备注,状态,单号,欠款", "'" + (m > 0 ? "收入类" : "支出类") + "'," + cls + ","
                + bank + ",'" + day + " 10:00:00'," + m + ",'" + note + "'," + state + ",'" + no + "'," + debt);
        }
        string Acc(string type, int id) { return web.Get("account/account.aspx?type=" + type + "&id=" + id); }
        string List(string page, string whereName, string where, string start = "", string end = "")
        {
            // The refresh request returns the table body followed by "<RecordCount>n", which is
            // why the tests use EndsWith on that marker to check how many rows matched.
            return web.Get(page + "?type=refresh&pagesize=15&page=1&dateType=&whereName=" + Uri.EscapeDataString(whereName)
                + "&where=" + Uri.EscapeDataString(where) + "&startDate=" + start + "&endDate=" + end);
        }
        static Dictionary<string, string> F(params string[] kv)
        {
            var d = new Dictionary<string, string>();
            // Pairs arguments as key, value; an odd count throws IndexOutOfRangeException on the
            // missing last value.
            for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
            return d;
        }
        const string A = "account/account.aspx";

        [Fact]
        public void Account_list_approve_void_and_reverse()
        {
            string u = U();
            // Bank starts at 1000; a is +200 under class 11 and b is -50 under class 12, both
            // unapproved (state 0).
            int bank = Bank("银行" + u), a = Entry(11, bank, 200, "收" + u), b = Entry(12, bank, -50, "支" + u);
            string list = List(A, "备注", u);
            Assert.Contains("其它收入", list);
            Assert.Contains("当前条件统计", list);
            Assert.EndsWith("<RecordCount>2", list);
            Assert.Contains("审核成功", Acc("shenhe", a));
            // Approving a adds its 200 to the bank: 1000 + 200 = 1200.
            Assert.Equal(1200, Num("select 金额 from bank where id=" + bank));
            Assert.Contains("已经审核过了", Acc("shenhe", a));
            // An approved entry can no longer be voided, and an unapproved one (b) cannot be
            // reversed, while voiding it succeeds.
            Assert.Contains("作废失败", Acc("zuofei", a));
            Assert.Contains("红冲失败", Acc("hongchong", b));
            Assert.Contains("作废成功", Acc("zuofei", b));
            Assert.Contains("红冲成功", Acc("hongchong", a));
            // Reversing a takes its 200 back out: 1200 - 200 = 1000.
            Assert.Equal(1000, Num("select 金额 from bank where id=" + bank));
            Assert.Contains("红冲失败", Acc("hongchong", a));
            // The second reversal is refused and must leave the balance at 1000, so a reversal is
            // counted only once.
            Assert.Equal(1000, Num("select 金额 from bank where id=" + bank));
            Assert.Contains("tip=\"已红冲\"", List(A, "备注", "收" + u));
            Assert.Contains("tip=\"已作废\"", List(A, "备注", "支" + u));
        }

        [Fact]
        public void List_filters_by_class_bank_state_and_dates()
        {
            string u = U();
            int bank = Bank("银行" + u), a = Entry(11, bank, 10, "f", 1, "", 0, "2003-04-01"), b = Entry(12, bank, -5, "f", 2, "", 0, "2003-04-02");
            // Both entries are already stored with states 1 and 2, so these filters read state
            // directly without any approval step.
            string spent = List(A, "id", "2", "2003-04-01", "2003-04-02");
            Assert.Contains("<td>" + b + "</td>", spent);
            Assert.DoesNotContain("<td>" + a + "</td>", spent);
            Assert.EndsWith("<RecordCount>2", List(A, "银行账户", "银行" + u));
            // Only b has state 2, so the state filter over 2003-04-01 to 2003-04-02 matches one
            // row.
            Assert.EndsWith("<RecordCount>1", List(A, "状态", "2", "2003-04-01", "2003-04-02"));
            // Without dates the bank filter matched both entries; limiting it to 2003-04-01 leaves
            // only a.
            Assert.EndsWith("<RecordCount>1", List(A, "银行账户", "银行" + u, "2003-04-01", "2003-04-01"));
            Assert.Contains("treeSelect(12)", web.Get(A));
            Assert.Contains("<RecordCount>", web.Get(A + "?type=refresh&pagesize=15&page=1&startDate=&endDate="));
        }

        [Fact]
        public void List_reads_a_hidden_state_and_shows_remarks_as_text_and_the_hour()
        {
            string u = U();
            int bank = Bank("银行" + u), a = Entry(11, bank, 10, "A<b>&" + u, 1);
            web.Exec("update account set 操作时间='2003-05-01 22:30:00' where id=" + a);
            string list = List(A, "备注", u);
            // The remark is sent back HTML-encoded, so its <b> and & come out as text rather than
            // markup.
            Assert.Contains("A&lt;b&gt;&amp;" + u, list);
            Assert.Contains("2003-05-01 22:30:00", list);
            // With the 状态 column hidden from the list, the page must still read the state: a has
            // state 1, so it offers hongchong and not shenhe. The finally block shows the column
            // again for the other tests.
            web.Exec("update TableSet set 是否显示=0 where 表名='account' and 字段名='状态'");
            try
            {
                list = List(A, "备注", u);
                Assert.Contains("hongchong(" + a + ")", list);
                Assert.DoesNotContain("shenhe(" + a + ")", list);
            }
            finally { web.Exec("update TableSet set 是否显示=1 where 表名='account' and 字段名='状态'"); }
        }

        [Fact]
        public void Approving_a_purchase_debt_moves_slip_and_supplier_and_reversing_moves_them_back()
        {
            string u = U();
            // Supplier owes 500 in 累计应付款; the slip CG+u totals 600 with 100 already paid.
            int bank = Bank("银行" + u), sup = web.Insert("supplier", "全称,累计应付款", "'供" + u + "',500");
            web.Insert("receipts", "单号,往来单位,成交金额,付款金额", "'CG" + u + "'," + sup + ",600,100");
            // A -200 entry of class 9 with 欠款=1 and the slip's 单号 ties the payment to that slip.
            int e = Entry(9, bank, -200, "还款", 0, "CG" + u, 1);
            Assert.Contains("审核成功", Acc("shenhe", e));
            // Approval moves 200 onto the slip (100 + 200 = 300), off the supplier's total (500 -
            // 200 = 300) and out of the bank (1000 - 200 = 800).
            Assert.Equal(300, Num("select 付款金额 from receipts where 单号='CG" + u + "'"));
            Assert.Equal(300, Num("select 累计应付款 from supplier where id=" + sup));
            Assert.Equal(800, Num("select 金额 from bank where id=" + bank));
            Assert.Contains("红冲成功", Acc("hongchong", e));
            // Reversal undoes all three: the slip goes back to 100, the supplier to 500 and the
            // bank to 1000.
            Assert.Equal(100, Num("select 付款金额 from receipts where 单号='CG" + u + "'"));
            Assert.Equal(500, Num("select 累计应付款 from supplier where id=" + sup));
            Assert.Equal(1000, Num("select 金额 from bank where id=" + bank));
            // A second reversal is refused and changes neither the slip nor the bank.
            Assert.Contains("红冲失败", Acc("hongchong", e));
            Assert.Equal(100, Num("select 付款金额 from receipts where 单号='CG" + u + "'"));
            Assert.Equal(1000, Num("select 金额 from bank where id=" + bank));
        }

        [Fact]
        public void Reversing_an_entry_of_a_slip_hands_it_to_the_slip_page()
        {
            string u = U();
            int bank = Bank("银行" + u);
            // Each item is "class table page": a slip row is made in the table, an approved entry
            // of that class carries the slip's 单号, and reversing the entry must answer with a
            // script that sends the request on to that page with the slip's id.
            foreach (var c in new[] { "3 expense ../sell/sell.aspx", "4 receipts ../buy/sellback1.aspx", "5 expense ../sell/backfactory.aspx",
                "6 receipts ../buy/buy.aspx", "10 pos ../sell/pos1.aspx" })
            {
                string[] k = c.Split(' ');
                int slip = web.Insert(k[1], "单号", "'H" + k[0] + u + "'");
                // receipts slips get -1 so Entry stores them as 支出类; the others get +1 and are
                // stored as 收入类.
                int e = Entry(int.Parse(k[0]), bank, k[1] == "receipts" ? -1 : 1, "r", 1, "H" + k[0] + u);
                Assert.Contains("url: '" + k[2] + "?type=hongchong&id=' + " + slip + ",", Acc("hongchong", e));
            }
        }

        [Fact]
        public void New_entry_new_bank_and_direct_approval()
        {
            string u = U();
            // Kept so the finally block can restore the bank that was default before; it is DBNull
            // when no bank had 默认=1.
            object oldDefault = web.Scalar("select max(id) from bank where 默认=1");
            try
            {
                Assert.Contains("添加成功", web.PostBack("account/addbank.aspx", "add", F("tb_bank", "新行" + u, "tb_money", "300.5", "cb_moren", "on")));
                int bank = Convert.ToInt32(web.Scalar("select id from bank where 全称='新行" + u + "'"));
                Assert.Equal(300.5, Num("select 金额 from bank where id=" + bank));
                // Ticking cb_moren must leave the new bank as the only default.
                Assert.Equal(0, Num("select count(*) from bank where 默认=1 and id<>" + bank));
                web.Exec("update config set 直接审核=1");
                string page = web.PostBack("account/addaccount.aspx", "add", F("dr_class", "12", "dr_bank", "" + bank, "tb_money", "80", "tb_remarks", "费" + u));
                // The page stores the posted 80 of class 12 as -80 under 支出类, which this lookup
                // depends on.
                int id = Convert.ToInt32(web.Scalar("select id from account where 备注='费" + u + "' and 金额=-80 and 大类='支出类'"));
                // With 直接审核=1 the add page answers with a script that calls the approval URL with
                // auto=auto instead of leaving the entry for later approval.
                Assert.Contains("url: 'account.aspx?type=shenhe&auto=auto&id='+" + id + ",", page);
                Assert.Equal("", web.Get(A + "?type=shenhe&auto=auto&id=" + id).Trim());
                // That automatic approval takes 80 from the new bank: 300.5 - 80 = 220.5.
                Assert.Equal(220.5, Num("select 金额 from bank where id=" + bank));
            }
            finally
            {
                web.Exec("update config set 直接审核=0");
                web.Exec("update bank set 默认=0");
                if (oldDefault != DBNull.Value) web.Exec("update bank set 默认=1 where id=" + oldDefault);
            }
        }

        [Fact]
        public void Wrong_amounts_names_and_dates_are_refused()
        {
            string u = U();
            // A non-numeric amount must be refused before anything is stored, which the count
            // below checks.
            Assert.Contains("添加失败", web.PostBack("account/addaccount.aspx", "add", F("dr_class", "11", "tb_money", "abc", "tb_remarks", "错" + u)));
            Assert.Equal(0, Num("select count(*) from account where 备注='错" + u + "'"));
            Assert.Contains("银行名称不能为空", web.PostBack("account/addbank.aspx", "add", F("tb_bank", "", "tb_money", "1")));
            Assert.Contains("金额格式不正确", web.PostBack("account/addbank.aspx", "add", F("tb_bank", "错" + u, "tb_money", "x")));
            Assert.Contains("请输入正确的日期", web.Get("reports/operate_day.aspx?type=refresh&start=abc&end=2003-01-01"));
        }

        [Fact]
        public void Account_classes_list_edit_and_delete()
        {
            string u = U();
            // parent sits under class 2 and child under parent, so deleting parent must also take
            // child.
            int parent = web.Insert("accountclass", "全称,上级", "'类" + u + "',2"), child = web.Insert("accountclass", "全称,上级", "'子" + u + "'," + parent);
            Assert.Contains("子" + u, web.Get("account/accountClass.aspx?type=refresh"));
            Assert.Contains("修改成功", web.PostBack("account/editaccountclass.aspx?id=" + parent, "add", F("tb_accounttclass", "办公用品", "tb_py", "")));
            // With tb_py left empty the page fills 拼音码 itself from the name; ToUpper makes the
            // check ignore the case it is stored in.
            Assert.Equal("BGYP", ((string)web.Scalar("select 拼音码 from accountclass where id=" + parent)).ToUpper());
            // One delete of parent reports 2 affected rows, parent and child, and neither remains
            // afterwards.
            Assert.Contains("受影响数据2条", web.Get("account/accountClass.aspx?type=delete&deleteID=" + parent));
            Assert.Equal(0, Num("select count(*) from accountclass where id in (" + parent + "," + child + ")"));
        }

        [Fact]
        public void Receivables_list_detail_and_collecting_a_debt()
        {
            string u = U(), no = "XS" + u;
            // The customer has 300 outstanding, which matches the slip below: 500 traded minus 200
            // already collected.
            int bank = Bank("银行" + u), sup = web.Insert("supplier", "全称,累计应收款", "'客" + u + "',300");
            web.Insert("expense", "单号,往来单位,制单人,业务员,成交金额,收款金额", "'" + no + "'," + sup + ",1,1,500,200");
            Assert.Contains("dataID=\"" + sup + "\"", List("account/collect.aspx", "客户名称", u));
            Assert.Contains("payMoney(\"" + no + "\"", web.Get("account/collect.aspx?type=loadDetail1&id=" + sup));
            string path = "account/collectMoney.aspx?listNum=" + no;
            // The collect form offers the remaining debt, 500 - 200 = 300.
            Assert.Contains("value=\"300\"", web.Get(path));
            Assert.Contains("不能超过欠款金额", web.PostBack(path, "Button1", F("tb_money", "301", "dr_bank", "" + bank)));
            // A posted maxMoney of 1000 does not raise the limit, so the 300 ceiling is checked on
            // the server.
            Assert.Contains("不能超过欠款金额", web.PostBack(path, "Button1", F("tb_money", "301", "maxMoney", "1000", "dr_bank", "" + bank)));
            // The slip number from the query string is echoed HTML-encoded.
            Assert.Contains("<td>X&amp;Y&lt;1</td>", web.Get("account/collectMoney.aspx?listNum=" + Uri.EscapeDataString("X&Y<1")));
            Assert.Contains("shenhenow(", web.PostBack(path, "Button1", F("tb_money", "120", "dr_bank", "" + bank)));
            // Collecting 120 stores an unapproved class 8 entry with 欠款=1 for the slip; nothing
            // moves until it is approved.
            int e = Convert.ToInt32(web.Scalar("select id from account where 单号='" + no + "' and 欠款=1 and 账务类别=8 and 状态=0 and 金额=120"));
            Assert.Contains("审核成功", Acc("shenhe", e));
            // After approval the slip has 200 + 120 = 320 collected, the customer owes 300 - 120 =
            // 180 and the bank holds 1000 + 120 = 1120.
            Assert.Equal(320, Num("select 收款金额 from expense where 单号='" + no + "'"));
            Assert.Equal(180, Num("select 累计应收款 from supplier where id=" + sup));
            Assert.Equal(1120, Num("select 金额 from bank where id=" + bank));
        }

        [Fact]
        public void Forms_clicked_after_the_right_was_taken_or_the_session_ended_change_nothing()
        {
            string u = U();
            int bank = Bank("银行" + u), cls = web.Insert("accountclass", "全称,上级", "'类" + u + "',2");
            int t = web.Insert("template", "单据类型,模板名称,模板内容", "'采购入库','模" + u + "','x'");
            web.Insert("expense", "单号,往来单位,制单人,业务员,成交金额,收款金额", "'XS" + u + "',1,1,1,500,200");
            // Each row is the right's name, the page path, the button to post, then field name and
            // value pairs.
            string[][] clicks =
            {
                new[] { "财务管理-添加", "account/addaccount.aspx", "add", "dr_class", "12", "dr_bank", "" + bank, "tb_money", "5", "tb_remarks", "费" + u },
                new[] { "应收账务-收款", "account/collectMoney.aspx?listNum=XS" + u, "Button1", "tb_money", "5", "dr_bank", "" + bank },
                new[] { "财务类别管理-修改", "account/editaccountclass.aspx?id=" + cls, "add", "tb_accounttclass", "改" + u },
                new[] { "模板管理-添加", "reports/addtemplate.aspx", "Button1", "listType", "采购入库", "templateName", "新" + u, "templateContent", "x" },
                new[] { "模板管理-修改", "reports/editTemplate.aspx?id=" + t, "Button1", "listType", "采购入库", "templateName", "改" + u },
            };
            try
            {
                foreach (var c in clicks)
                {
                    // The hidden fields come from a GET made with full rights, so each post below
                    // is a valid form that arrives after login or the right is gone.
                    var form = web.HiddenFields(c[1]);
                    foreach (var field in F(c.Skip(3).ToArray())) form[field.Key] = field.Value;
                    Assert.Contains("还没登录", web.Anonymous().PostBack(c[1], c[2], form));
                    // The same form posted while the fixture withholds the right named by c[0]
                    // must be refused with the no-rights message.
                    web.WithoutRights(() => Assert.Contains("您没有这个权限", web.PostBack(c[1], c[2], form)), c[0]);
                }
                // Neither refused post may have written anything: no entry, no renamed class and
                // no new or renamed template.
                Assert.Equal(0, Num("select count(*) from account where 单号='XS" + u + "' or 备注='费" + u + "'"));
                Assert.Equal(0, Num("select count(*) from accountclass where 全称='改" + u + "'"));
                Assert.Equal(0, Num("select count(*) from template where 模板名称 in ('新" + u + "','改" + u + "')"));
            }
            finally { web.Exec("delete from template where 模板名称 in ('模" + u + "','新" + u + "','改" + u + "')"); }
        }

        [Fact]
        public void Print_templates_add_copy_edit_delete_and_default()
        {
            string u = U(), T = "reports/template.aspx?type=";
            // The current default template for 采购入库 is kept so finally can make it default again.
            int old = Convert.ToInt32(web.Scalar("select id from template where 单据类型='采购入库' and 默认=1"));
            try
            {
                Assert.Contains("添加模板成功", web.PostBack("reports/addtemplate.aspx", "Button1",
                    F("listType", "采购入库", "templateName", "模" + u, "cb_default", "on", "templateContent", "<p>{list_单号}</p>")));
                int mine = Convert.ToInt32(web.Scalar("select id from template where 模板名称='模" + u + "'"));
                // Adding a template with cb_default ticked clears the default flag on the old one.
                Assert.Equal(0, Num("select 默认 from template where id=" + old));
                Assert.Contains("模" + u, List("reports/template.aspx", "模板名称", u));
                Assert.Contains("复制成功", web.Get(T + "copy&copyID=" + mine));
                // Assumes the copy gets the next id after mine, which holds only while no other
                // row is added to template in between.
                int copy = mine + 1;
                // The edit page shows the copied content HTML-encoded inside the form.
                Assert.Contains("&lt;p&gt;{list_单号}", web.Get("reports/editTemplate.aspx?id=" + copy));
                Assert.Contains("修改模板成功", web.PostBack("reports/editTemplate.aspx?id=" + copy, "Button1", F("templateName", "改" + u, "cb_default", "on")));
                Assert.Equal(1, Num("select 默认 from template where id=" + copy));
                    Assert.Contains("删除失败", web.Get(T + "delete&deleteID=" + old));
                Assert.Contains("受影响数据2条", web.Get(T + "delete&deleteID=" + old + "," + mine + "," + copy));
            }
            finally
            {
                web.Exec("delete from template where 模板名称 in ('模" + u + "','改" + u + "')");
                web.Exec("update template set 默认=1 where id=" + old);
            }
        }

        [Fact]
        public void Template_list_shows_names_as_text_and_answers_a_refresh_without_a_search()
        {
            string u = U();
            // The name holds markup characters, which the list must show encoded inside its cell.
            int t = web.Insert("template", "单据类型,模板名称,模板内容", "'采购入库','A<b>&" + u + "','x'");
            try
            {
                Assert.Contains("<td>A&lt;b&gt;&amp;" + u + "</td>", List("reports/template.aspx", "模板名称", u));
                // A refresh without whereName or where must still return a list ending in the
                // record count.
                Assert.Contains("<RecordCount>", web.Get("reports/template.aspx?type=refresh&pagesize=15&page=1"));
            }
            finally { web.Exec("delete from template where id=" + t); }
        }

        [Fact]
        public void Daily_report_sums_approved_entries_per_day()
        {
            int bank = Bank("银行" + U());
            // Four approved entries on 2003-03-07: 100 (class 3) and 30 (class 11) in, -40 (class
            // 6) and -5 (class 12) out.
            foreach (var m in new[] { 100, 30, -40, -5 }) Entry(m == 100 ? 3 : m == 30 ? 11 : m == -40 ? 6 : 12, bank, m, "d", 1, "", 0, "2003-03-07");
            // This unapproved 999 must not appear in any sum.
            Entry(3, bank, 999, "d", 0, "", 0, "2003-03-07");
            string r = web.Get("reports/operate_day.aspx?type=refresh&start=2003-03-06&end=2003-03-07");
            // The day's row reads in 100 and 30 summed to 130, out -40 and -5 summed to -45, and a
            // net of 130 - 45 = 85. The exact totals hold only while no other row on 2003-03-06 or
            // 2003-03-07 is approved.
            Assert.Contains("2003-03-07</td><td>100</td><td>30</td><td>130</td><td>-40</td><td>-5</td><td>-45</td><td>85</td>", r);
            Assert.Contains("合计:</td><td>100</td><td>30</td><td>130</td><td>-40</td><td>-5</td><td>-45</td><td>85</td>", r);
        }

        [Fact]
        public void Export_of_ticked_entries_opens_as_xls()
        {
            string u = U();
            int bank = Bank("银行" + u), a = Entry(11, bank, 12.5, "x", 1), b = Entry(12, bank, -3, "y" + u);
            // The bytes must open as an old-format .xls workbook, which is why HSSFWorkbook rather
            // than an .xlsx reader parses them.
            var sheet = new HSSFWorkbook(new MemoryStream(web.GetBytes("plugins/accountExcel.aspx?id=" + a + "," + b))).GetSheetAt(0);
            Assert.Contains("excel", web.ContentType);
            // LastRowNum is zero-based, so 2 means a header row and one row for each of the two
            // ticked entries.
            Assert.Equal(2, sheet.LastRowNum);
            var cells = new List<string>();
            for (int r = 1; r <= 2; r++)
                for (int c = 0; c < sheet.GetRow(0).LastCellNum; c++) cells.Add(sheet.GetRow(0).GetCell(c).StringCellValue + "=" + sheet.GetRow(r).GetCell(c).StringCellValue);
            // The values come from both rows: the class name and 已审核 from a (class 11, state 1),
            // the remark and 支出类 from b.
            foreach (var v in new[] { "账务类别=其它收入", "银行账户=银行" + u, "状态=已审核", "备注=y" + u, "大类=支出类" }) Assert.Contains(v, cells);
        }
    }
}
