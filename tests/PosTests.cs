/*
 * Builds a small shop per test (depot, cash and card accounts, a product with one bottle unit and
 * two case units, a terminal), pays through the till pages as that terminal, and works each sale
 * through the back-office pages, checking stock, accounts and states in the database. The random
 * suffix U keeps every name, barcode and code unique, so queries filter by it. Pay builds the
 * payload, Twice escapes it, and LastSale, Stock and Bank read the results back.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    /// <summary>The POS till (sell/pos.aspx), its sales list (sell/pos1.aspx) and the terminals (sell/posm.aspx, POS/editPos.aspx).</summary>
    [Collection("web")]
    public class PosTests
    {
        readonly WebFixture web;
        public PosTests(WebFixture web) { this.web = web; }

        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own suffix.
        /// </summary>
        readonly string U = Guid.NewGuid().ToString("N").Substring(0, 10);
        int depot, cash, card, product, terminal;


        // a depot, a cash and a card account, a product sold by the bottle (A+U) and by the case of 6 (A+U, B+U), a terminal T+U / pw
        void Shop(bool audit = false)
        {
            depot = web.Insert("depot", "全称", "N'仓" + U + "'");
            cash = web.Insert("bank", "全称", "N'现金" + U + "'");
            card = web.Insert("bank", "全称", "N'银行" + U + "'");
            product = web.Insert("product", "商品名称", "N'茶" + U + "'");
            // Barcode A+U is on both the bottle and the first case, so scanning it finds two
            // units; B+U belongs only to the second case.
            web.Insert("unit", "UID,单位名称,换算比率,条形码,规格,零售价", product + ",N'瓶',1,'A" + U + "','500ml',2.5");
            web.Insert("unit", "UID,单位名称,换算比率,条形码,零售价", product + ",N'箱',6,'A" + U + "',14");
            web.Insert("unit", "UID,单位名称,换算比率,条形码,零售价", product + ",N'箱',6,'B" + U + "',14");
            terminal = web.Insert("posm", "POS机名称,编码,密码,出货仓库,现金支付方式,银行卡支付方式,默认业务员,立即审核",
                "N'机" + U + "','T" + U + "','pw'," + depot + "," + cash + "," + card + ",1," + (audit ? 1 : 0));
        }

        /// <summary>
        /// Escapes twice: θ becomes %CE%B8 after the first pass and %25CE%25B8 after the second,
        /// which is what goes into addstr.
        /// </summary>
        static string Twice(string s) { return Uri.EscapeDataString(Uri.EscapeDataString(s)); }

        // a till logged in as the terminal
        WebSession Till(WebSession till = null)
        {
            till = till ?? web.Anonymous();
            till.Get("sell/pos.aspx?type=login&code=T" + U + "&pwd=pw");
            return till;
        }

        // 2 bottles and 1 case: 19, paid 4 by card and 15 in cash
        string Pay(WebSession till, bool audit = false, string more = "")
        {
            // 19 = 2 bottles × 2.5 + 1 case × 14, and 4 + 15 = 19; the last head field sends the
            // till's own approve flag as True or False.
            string head = string.Join("θ", "19", "1", depot.ToString(), "null", "1", card.ToString(), cash.ToString(), "4", "15", terminal.ToString(), audit ? "True" : "False");
            // Each item is θ-separated: product id, ratio, barcode, name, unit, spec, price and
            // quantity, mirroring the unit rows Shop inserts; τ separates items, and more is
            // appended after the last one.
            string items = product + "θ1θA" + U + "θ茶θ瓶θ500mlθ2.5θ2τ" + product + "θ6θB" + U + "θ茶θ箱θθ14θ1" + more;
            return till.Get("sell/pos.aspx?type=pay&addstr=" + Twice(head + "Φ" + items));
        }

        /// <summary>
        /// The highest pos id for this terminal, which the tests take as the sale just paid.
        /// </summary>
        int LastSale() { return Convert.ToInt32(web.Scalar("select max(id) from pos where POS机ID=" + terminal)); }
        /// <summary>
        /// Stock is counted in bottles, so approving one sale moves it by 8.
        /// </summary>
        object Stock() { return web.Scalar("select 数量 from stock where 商品ID=" + product + " and 仓库=" + depot); }
        object Bank(int id) { return web.Scalar("select 金额 from bank where id=" + id); }
        string Cookies(WebSession till) { return till.Cookies.GetCookieHeader(new Uri(web.BaseUrl)); }

        [Fact]
        public void Till_logs_in_scans_a_barcode_and_pays_cash_and_card()
        {
            Shop();
            var till = web.Anonymous();
            Assert.Contains("id=\"posTable\"", till.Get("sell/pos.aspx"));
            Assert.Contains("编码或密码错误", till.Get("sell/pos.aspx?type=login&code=T" + U + "&pwd=no"));
            // Paying before the terminal logs in is refused and must leave no pos row for it.
            Assert.Contains("还没登录", Pay(till));
            Assert.Equal(0, web.Scalar("select count(*) from pos where POS机ID=" + terminal));
            string login = till.Get("sell/pos.aspx?type=login&code=T" + U + "&pwd=pw");
            Assert.Contains("$('#config').attr('posID','" + terminal + "');", login);
            // The login reply carries the terminal id, and the password must not appear in any
            // cookie.
            Assert.DoesNotContain("pw", Cookies(till));
            Assert.Contains("$(function(){$('#config').attr('业务员','1');", till.Get("sell/pos.aspx"));
            // B+U matches one unit, so the product row is added at once, with ratio 6 in data1.
            Assert.Contains("$('#posTable tbody').append('<tr data=\"" + product + "\" data1=\"6\">", till.Get("sell/pos.aspx?type=getProduct&code=B" + U));

            Assert.Contains("交易成功!", Pay(till));
            var sale = web.Table("select * from pos where id=" + LastSale()).Rows[0];
            Assert.Matches(@"^POS-\d{8}-\d{4}$", (string)sale["单号"]);
            // State 0 means not yet approved; the amounts must be boxed doubles for Equal to match
            // 19.0.
            Assert.Equal(new object[] { 19.0, 4.0, 15.0, 0, depot }, new[] { sale["销售金额"], sale["银行支付数"], sale["现金支付数"], sale["状态"], sale["出货仓库"] });
            Assert.Equal(2, web.Scalar("select count(*) from posDetail where 单号='" + sale["单号"] + "'"));
        }

        [Fact]
        public void Till_choice_list_unknown_barcode_numbering_and_bad_input()
        {
            Shop();
            var till = Till();
            // A+U matches two units, so the reply shows a choice list with two rows and the mask
            // instead of adding a row.
            string several = till.Get("sell/pos.aspx?type=getProduct&code=A" + U);
            Assert.Contains("class=\"TrSelect\"", several);
            Assert.Contains("$('#multiProduct').show();showMask();", several);
            Assert.Equal(2, Regex.Matches(several, "<tr ").Count);
            Assert.Contains("没有这件商品", till.Get("sell/pos.aspx?type=getProduct&code=none" + U));
            // A name with <, >, & and a quote, a unit <i> and a spec with a backslash check that
            // the reply escapes HTML and doubles the backslash.
            int odd = web.Insert("product", "商品名称", "N'A<b>&''" + U + "'");
            web.Insert("unit", "UID,单位名称,换算比率,条形码,规格,零售价", odd + ",N'<i>',1,'C" + U + "',N'1\\2',1");
            Assert.Contains("<td>A&lt;b&gt;&amp;&#39;" + U + "</td><td>&lt;i&gt;</td><td>1\\\\2</td>", till.Get("sell/pos.aspx?type=getProduct&code=C" + U));
            // A second unit on barcode C+U turns the reply into the choice list, where the same
            // text is escaped inside attributes.
            web.Insert("unit", "UID,单位名称,换算比率,条形码,零售价", odd + ",N'<i>',6,'C" + U + "',6");
            Assert.Contains("商品名称=\"A&lt;b&gt;&amp;&#39;" + U + "\" 单位=\"&lt;i&gt;\"", till.Get("sell/pos.aspx?type=getProduct&code=C" + U));
            Assert.Contains("编码或密码错误", till.Get("sell/pos.aspx?type=login&code=&pwd="));

            Pay(till); int first = LastSale();
            Pay(till); int second = LastSale();
            // Substring(13) skips POS-, the 8 digits and the dash (4 + 8 + 1), leaving the 4-digit
            // serial, which must rise by one per sale.
            Func<int, int> serial = id => int.Parse(((string)web.Scalar("select 单号 from pos where id=" + id)).Substring(13));
            Assert.Equal(serial(first) + 1, serial(second));

            // A payload whose head and item are cut short gets an empty reply and writes no sale.
            Assert.Equal("", till.Get("sell/pos.aspx?type=pay&addstr=" + Twice("19θ1Φ" + product + "θ1")));
            Assert.Equal(second, LastSale());
        }

        [Fact]
        public void Tills_paying_at_once_take_their_own_numbers_and_a_sale_is_written_whole()
        {
            Shop();
            WebSession a = Till(), b = Till();
            // This connection updates the POS numbering row in an open transaction and holds its
            // lock, so both payments started below have to wait for it.
            var hold = 进销存高级版.conn.GetConnection();
            hold.Open();
            var tran = hold.BeginTransaction();
            new System.Data.SqlClient.SqlCommand("update listSet set 流水号=流水号 where 单据类型='POS端'", hold, tran).ExecuteNonQuery();
            Task<string> payA = Task.Run(() => Pay(a)), payB = Task.Run(() => Pay(b));
            Thread.Sleep(2000); // both tills wait for the numbering row
            // Rolling back releases the lock; both payments must then finish, each with its own
            // number and both detail rows.
            tran.Rollback();
            hold.Close();
            Assert.Contains("交易成功!", payA.Result);
            Assert.Contains("交易成功!", payB.Result);
            var numbers = web.Table("select 单号,(select count(*) from posDetail b where b.单号=a.单号) from pos a where POS机ID=" + terminal);
            Assert.Equal(2, numbers.Rows.Count);
            Assert.NotEqual(numbers.Rows[0][0], numbers.Rows[1][0]);
            Assert.Equal("2 2", numbers.Rows[0][1] + " " + numbers.Rows[1][1]);

            // a unit without a retail price: its detail can't be written, so neither is the sale
            Assert.Contains("交易失败!", Pay(a, false, "τ" + product + "θ1θA" + U + "θ茶θ瓶θθθ1"));
            Assert.Equal(2, web.Scalar("select count(*) from pos where POS机ID=" + terminal));
            // Both surviving sales have 2 details each, so 4 rows; every barcode is one letter
            // followed by U.
            Assert.Equal(4, web.Scalar("select count(*) from posDetail where 条形码 like '_" + U + "'"));
        }

        [Fact]
        public void Till_locks_and_unlocks_only_with_its_password()
        {
            var till = web.Anonymous();
            Assert.Contains("解锁错误", till.Get("sell/pos.aspx?type=unlock&pwd=x"));
            Assert.Equal("locked();", till.Get("sell/pos.aspx?type=lock&pwd=k" + U));
            // The lock password must not be kept in a cookie, yet the next page load still shows
            // the till locked.
            Assert.DoesNotContain("k" + U, Cookies(till));
            Assert.Contains("locked();", till.Get("sell/pos.aspx"));
            Assert.Equal("locked();", till.Get("sell/pos.aspx?type=lock&pwd=wrong")); // a locked till keeps its password
            Assert.Contains("密码错误", till.Get("sell/pos.aspx?type=unlock&pwd=wrong"));
            Assert.Equal("unlocked();", till.Get("sell/pos.aspx?type=unlock&pwd=k" + U));
            Assert.DoesNotContain("locked();", till.Get("sell/pos.aspx"));
        }

        [Fact]
        public void Back_office_lists_details_approves_voids_and_reverses_sales()
        {
            Shop();
            var till = Till();
            Pay(till); int sale = LastSale();
            Pay(till); int other = LastSale();
            // With one row per page, page 2 holds the earlier sale while the count is 2, so the
            // newer sale comes first.
            string list = web.Get("sell/pos1.aspx?type=refresh&pagesize=1&page=2&startDate=&endDate=&dateType=&whereName=POS%E7%AB%AF%E7%BC%96%E7%A0%81&where=T" + U);
            Assert.EndsWith("<RecordCount>2", list);
            Assert.Contains("shenhe(" + sale + ");", list);
            // An extra detail row with HTML characters in its name; the detail page must escape
            // it, and the total stays 19.
            web.Insert("posDetail", "单号,商品ID,商品名称", "'" + web.Scalar("select 单号 from pos where id=" + sale) + "'," + product + ",N'A<b>&'");
            string detail = web.Get("sell/pos1.aspx?type=detail&id=" + sale);
            Assert.Contains("合计:</td><td>&nbsp;19&nbsp;", detail);
            Assert.Contains("&nbsp;A&lt;b&gt;&amp;&nbsp;", detail);

            Assert.Contains("审核成功!", web.Get("sell/pos1.aspx?type=shenhe&id=" + sale));
            // Approval takes 8 bottles out of stock (2 × 1 + 1 × 6), puts 15 in cash and 4 on the
            // card, and writes two account rows of category 10 with state 1.
            Assert.Equal(-8.0, Stock());
            Assert.Equal(new object[] { 15.0, 4.0 }, new[] { Bank(cash), Bank(card) });
            Assert.Equal(2, web.Scalar("select count(*) from account where 账务类别=10 and 状态=1 and 单号=(select 单号 from pos where id=" + sale + ")"));
            Assert.Contains("作废失败!", web.Get("sell/pos1.aspx?type=zuofei&id=" + sale));
            Assert.Equal(1, web.Scalar("select 状态 from pos where id=" + sale));

            // Reversing sets state 3, returns stock and both accounts to 0 and marks both account
            // rows with state 3; a second reversal is refused and changes nothing.
            Assert.Contains("红冲成功!", web.Get("sell/pos1.aspx?type=hongchong&id=" + sale));
            Assert.Equal(new object[] { 0.0, 0.0, 0.0, 3 }, new[] { Stock(), Bank(cash), Bank(card), web.Scalar("select 状态 from pos where id=" + sale) });
            Assert.Equal(2, web.Scalar("select count(*) from account where 状态=3 and 单号=(select 单号 from pos where id=" + sale + ")"));
            Assert.Contains("红冲失败!", web.Get("sell/pos1.aspx?type=hongchong&id=" + sale));
            Assert.Equal(new object[] { 0.0, 0.0, 0.0, 3 }, new[] { Stock(), Bank(cash), Bank(card), web.Scalar("select 状态 from pos where id=" + sale) });

            // The unapproved sale can't be reversed but can be voided, which sets state 2; a
            // voided sale can't be reversed either, and neither attempt moves stock or accounts.
            Assert.Contains("红冲失败!", web.Get("sell/pos1.aspx?type=hongchong&id=" + other));
            Assert.Contains("作废成功!", web.Get("sell/pos1.aspx?type=zuofei&id=" + other));
            Assert.Equal(2, web.Scalar("select 状态 from pos where id=" + other));
            Assert.Contains("红冲失败!", web.Get("sell/pos1.aspx?type=hongchong&id=" + other));
            Assert.Equal(new object[] { 0.0, 0.0, 0.0, 2 }, new[] { Stock(), Bank(cash), Bank(card), web.Scalar("select 状态 from pos where id=" + other) });
        }

        [Fact]
        public void Back_office_rules_login_dates_and_a_second_approval()
        {
            Shop();
            Pay(Till()); int sale = LastSale();
            Assert.Contains("还没登录", web.Anonymous().Get("sell/pos1.aspx?type=shenhe&id=" + sale));
            string day = DateTime.Now.ToString("yyyy-MM-dd");
            string q = "sell/pos1.aspx?type=refresh&pagesize=15&page=1&dateType=&whereName=POS%E7%AB%AF%E7%BC%96%E7%A0%81&where=T" + U;
            Assert.EndsWith("<RecordCount>1", web.Get(q + "&startDate=" + day + "&endDate=" + day));
            Assert.EndsWith("<RecordCount>0", web.Get(q + "&startDate=2000-01-01&endDate=2000-01-02"));
            Assert.Contains("<option value=\"POS端编码\">", web.Get("sell/pos1.aspx?type=getSelect"));
            web.Get("sell/pos1.aspx?type=shenhe&id=" + sale);
            Assert.Contains("已经审核过了!", web.Get("sell/pos1.aspx?type=shenhe&id=" + sale));
            Assert.Equal(-8.0, Stock());
        }

        [Fact]
        public void A_terminal_that_approves_at_once_has_its_sale_approved_by_the_sales_page()
        {
            Shop(true);
            Pay(Till()); int other = LastSale();
            web.WithoutRights(() =>
            {
                string reply = Pay(Till(web), true);
                int sale = LastSale();
                // With the terminal set to approve at once, the pay reply holds a call to
                // pos1.aspx with auto=auto and the new id; requesting it approves the sale with an
                // empty reply and puts 15 in cash.
                Assert.Contains("url: 'pos1.aspx?type=shenhe&auto=auto&id='+" + sale + ",", reply);
                Assert.Equal("", web.Get("sell/pos1.aspx?type=shenhe&auto=auto&id=" + sale));
                Assert.Equal(1, web.Scalar("select 状态 from pos where id=" + sale));
                Assert.Equal(15.0, Bank(cash));
                // a sale this till did not just pay needs the right
                Assert.Contains("您没有这个权限!", web.Get("sell/pos1.aspx?type=shenhe&auto=auto&id=" + other));
                Assert.Equal(0, web.Scalar("select 状态 from pos where id=" + other));
                // a terminal not set to approve at once: the till's own flag does not count
                web.Exec("update posm set 立即审核=0 where id=" + terminal);
                // With the terminal flag cleared, the pay reply has no auto call, and an auto
                // request for that sale is refused.
                Assert.DoesNotContain("auto=auto", Pay(Till(web), true));
                Assert.Contains("您没有这个权限!", web.Get("sell/pos1.aspx?type=shenhe&auto=auto&id=" + LastSale()));
                Assert.Equal(0, web.Scalar("select 状态 from pos where id=" + LastSale()));
            }, "POS端销售-审核");
        }

        [Fact]
        public void Terminals_list_edit_and_delete()
        {
            Shop();
            Assert.Contains("<td>T" + U + "</td><td>仓" + U + "</td>", web.Get("sell/posm.aspx?type=refresh&where=&whereName=&pagesize=100&page=1&startDate=&endDate=&dateType="));
            string edit = "POS/editPos.aspx?id=" + terminal;
            // The password is set to a known value so the test can check that it is absent from
            // the decoded __VIEWSTATE and kept after saving.
            web.Exec("update posm set 密码='s" + U + "' where id=" + terminal);
            string page = web.Get(edit);
            Assert.Contains("value=\"T" + U + "\"", page);
            // __VIEWSTATE is base64; decoding it as UTF-8 is enough to search for the password
            // text.
            string state = Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Match(page, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value));
            Assert.DoesNotContain("s" + U, state);
            Assert.Contains("<option selected=\"selected\" value=\"" + card + "\">银行" + U, page);
            // The postback sends only the name, the print mode and the approve checkbox; the row
            // must show these, keep the password, and store 1 and true.
            string saved = web.PostBack(edit, "Button1", new Dictionary<string, string> { { "posName", "新" + U }, { "dr_print", "1" }, { "cb_shenhe", "on" } });
            Assert.Contains("修改成功!", saved);
            var row = web.Table("select * from posm where id=" + terminal).Rows[0];
            Assert.Equal(new object[] { "新" + U, "s" + U, 1, true }, new[] { row["POS机名称"], row["密码"], row["打印方式"], row["立即审核"] });
            Assert.Contains("删除成功!受影响数据1条。", web.Get("sell/posm.aspx?type=delete&deleteID=" + terminal));
            Assert.Equal(0, web.Scalar("select count(*) from posm where id=" + terminal));
        }

        [Fact]
        public void Terminal_rules_unique_code_own_permission_and_managed_depots()
        {
            Shop();
            int other = web.Insert("posm", "编码,密码", "'O" + U + "','x'");
            Assert.Contains("已经存在这个编码!", web.PostBack("POS/editPos.aspx?id=" + other, "Button1", new Dictionary<string, string> { { "code", "T" + U } }));
            Assert.Contains("还没登录", web.Anonymous().PostBack("POS/editPos.aspx?id=" + other, "Button1", new Dictionary<string, string> { { "posName", "匿" + U } }));
            Assert.Equal(DBNull.Value, web.Scalar("select POS机名称 from posm where id=" + other));
            // A deleteID that is not a plain id gets an empty reply.
            Assert.Equal("", web.Get("sell/posm.aspx?type=delete&deleteID=1;drop"));

            // Group 1's two rights are saved here so that finally can restore them after the test
            // removes them.
            var powers = web.Table("select PowerContent,PowerID from UserPower where GroupID=1 and PowerContent in ('库存查询-查询','POS端管理-查询')");
            web.Exec("delete from UserPower where GroupID=1 and PowerContent='库存查询-查询'");
            int depotManager = web.Insert("depotManager", "管理员,仓库", "1," + depot);
            int rights = Convert.ToInt32(web.Scalar("select 仓库权限 from config"));
            web.Exec("update config set 仓库权限=1");
            try
            {
                Assert.Contains("<td>T" + U + "</td><td>仓" + U + "</td>", web.Get("sell/posm.aspx?type=refresh&pagesize=100&page=1"));
                web.Exec("update tableset set 是否显示=0 where 表名='posm' and 字段名='出货仓库'");
                Assert.Contains("<td>T" + U + "</td><td>admin</td>", web.Get("sell/posm.aspx?type=refresh&pagesize=100&page=1"));
                string page = web.Get("POS/editPos.aspx?id=" + terminal);
                // The depot dropdown must list as many options as there are depotManager rows for
                // manager 1.
                Assert.Equal(web.Scalar("select count(*) from depotManager where 管理员=1"), Regex.Matches(Regex.Match(page, "id=\"dr_depot\".*?</select>", RegexOptions.Singleline).Value, "<option").Count);
                web.Exec("delete from UserPower where GroupID=1 and PowerContent='POS端管理-查询'");
                Assert.Contains("您没有这个权限", web.Get("sell/posm.aspx?type=refresh&pagesize=15&page=1"));
                Assert.Contains("您没有这个权限", web.Get("POS/editPos.aspx?id=" + terminal));
            }
            finally
            {
                // Restores the settings, the column visibility, the added depotManager row and the
                // two rights, deleting first so a right is never inserted twice.
                web.Exec("update config set 仓库权限=" + rights);
                web.Exec("update tableset set 是否显示=1 where 表名='posm' and 字段名='出货仓库'");
                web.Exec("delete from depotManager where id=" + depotManager);
                web.Exec("delete from UserPower where GroupID=1 and PowerContent in ('库存查询-查询','POS端管理-查询')");
                foreach (System.Data.DataRow p in powers.Rows) web.Exec("insert into UserPower (GroupID,PowerContent,PowerID) values (1,N'" + p[0] + "'," + p[1] + ")");
            }
        }
    }
}
