/*
 * Runs four slip kinds through their web pages: list, detail, approve (shenhe), void (zuofei),
 * reverse (hongchong), print and Excel export. These are the purchase, the sales return, the sale
 * and the purchase return. Make seeds one self-contained slip per call, with its own bank,
 * partner, depot and product under a fresh suffix, so the bank, stock and balance can be checked
 * for exact amounts. The Kinds row picked by name supplies every page, table and column that
 * differs between kinds. The small helpers read state back from the database after each page call.
 */
using System;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using Xunit;

namespace Tests
{
    /// <summary>Purchase, sales and return slips: lists and detail, approve, void, reverse, print and Excel export.</summary>
    [Collection("web")]
    public class SlipTests
    {
        readonly WebFixture web;
        public SlipTests(WebFixture web) { this.web = web; }

        // kind: list page, slip table, 类型, 付款/收款, depot column, print page, template type, export url
        static readonly string[][] Kinds =
        {
            new[] { "buy", "buy/buy.aspx", "receipts", "1", "付款", "入货仓库", "sell/buy.aspx", "采购入库", "plugins/buy2Excel.aspx?name=receipts&id=" },
            new[] { "sellback", "buy/sellback1.aspx", "receipts", "2", "付款", "入货仓库", "reports/sellback.aspx", "销售退货", "plugins/sellback2Excel.aspx?id=" },
            new[] { "sell", "sell/sell.aspx", "expense", "1", "收款", "出货仓库", "reports/sell.aspx", "销售产品", "plugins/sell2Excel.aspx?name=expense&id=" },
            new[] { "backfactory", "sell/backfactory.aspx", "expense", "2", "收款", "出货仓库", "reports/backfactory.aspx", "采购退货", "plugins/sell2Excel.aspx?name=backfactory&id=" },
        };

        /// <summary>
        /// K is the slip's Kinds row with the kind name at index 0, so K[1] is the list page and
        /// K[8] the export url. U is the suffix of its names, No its 单号, and the ints are the ids
        /// of the slip and of the rows it points to.
        /// </summary>
        class Slip { public string[] K; public string U, No; public int Id, Bank, Supplier, Depot, Product; }

        /// <summary>A slip of 100 (4 boxes of 12 at 25), 60 paid through a new bank holding 1000, with its own partner, depot and product.</summary>
        Slip Make(string kind)
        {
            // First throws on an unknown kind. The suffix is the first 8 hex digits of a new Guid,
            // so two slips made in one test never share names.
            var s = new Slip { K = Kinds.First(k => k[0] == kind), U = Guid.NewGuid().ToString("N").Substring(0, 8) };
            s.No = kind + "-" + s.U;
            // The bank starts at 1000, so the 60 paid leaves 940 for purchases and sales returns
            // and 1060 for sales and purchase returns.
            s.Bank = web.Insert("bank", "全称,金额", "'银行" + s.U + "',1000");
            s.Supplier = web.Insert("supplier", "全称", "'单位" + s.U + "'");
            s.Depot = web.Insert("depot", "全称", "'仓库" + s.U + "'");
            s.Product = web.Insert("product", "商品名称", "'商品" + s.U + "'");
            // One 箱 unit of ratio 12.
            web.Exec("insert into unit (UID,单位名称,换算比率) values (" + s.Product + ",'箱',12)");
            // 成交金额 is 100 and 付款金额 or 收款金额 is 60, so 40 stays owed. 类型 1 or 2 tells the two kinds
            // that share a table apart.
            s.Id = web.Insert(s.K[2], "单号,类型,往来单位,支付银行," + s.K[5] + ",制单人,业务员,成交金额," + s.K[4] + "金额",
                "'" + s.No + "'," + s.K[3] + "," + s.Supplier + "," + s.Bank + "," + s.Depot + ",1,1,100,60");
            // One detail line of 4 boxes at 25 with ratio 12 and 小计 100, so approving moves 4 × 12
            // = 48 pieces of stock.
            web.Exec("insert into " + s.K[2] + "Detail (单据编号,商品ID,商品名称,单位比率,单价,数量,折后单价,小计,备注) values ('"
                + s.No + "'," + s.Product + ",'商品" + s.U + "',12,25,4,25,100,'行备注" + s.U + "')");
            return s;
        }


        /// <summary>
        /// Sends an action to the kind's list page. The id defaults to this slip's and can be
        /// overridden to send a bad one.
        /// </summary>
        string Act(Slip s, string type, string id = null) { return web.Get(s.K[1] + "?type=" + type + "&id=" + (id ?? s.Id.ToString())); }
        double Num(string sql) { return Convert.ToDouble(web.Scalar(sql)); }
        /// <summary>
        /// The tests read 状态 0 as new, 1 as approved, 2 as voided and 3 as reversed.
        /// </summary>
        int State(Slip s) { return Convert.ToInt32(web.Scalar("select 状态 from " + s.K[2] + " where id=" + s.Id)); }
        double Stock(Slip s) { return Num("select 数量 from stock where 商品ID=" + s.Product + " and 仓库=" + s.Depot); }
        double Bank(Slip s) { return Num("select 金额 from bank where id=" + s.Bank); }
        /// <summary>
        /// The partner's running balance: 累计应付款 for kinds kept in receipts, 累计应收款 for kinds kept in
        /// expense.
        /// </summary>
        double Due(Slip s) { return Num("select " + (s.K[2] == "receipts" ? "累计应付款" : "累计应收款") + " from supplier where id=" + s.Supplier); }

        /// <summary>
        /// The date range is passed unescaped in yyyy-MM-dd form and applies to 制单时间.
        /// </summary>
        string List(Slip s, string whereName, string where, string start = "", string end = "")
        {
            return web.Get(s.K[1] + "?type=refresh&whereName=" + Uri.EscapeDataString(whereName) + "&where=" + Uri.EscapeDataString(where)
                + "&pagesize=10&page=1&startDate=" + start + "&endDate=" + end + "&dateType=" + Uri.EscapeDataString("制单时间"));
        }

        [Theory, InlineData("buy"), InlineData("sellback"), InlineData("sell"), InlineData("backfactory")]
        public void ListShowsTheSlipWithItsButtonsAndDetail(string kind)
        {
            var s = Make(kind);
            string list = List(s, "单号", s.No);
            Assert.EndsWith("<RecordCount>1", list);
            // _sh0.gif is the state-0 image, and a new slip's row offers approve, void and print.
            Assert.Contains("_sh0.gif", list);
            Assert.Contains("shenhe(" + s.Id + ")", list);
            Assert.Contains("zuofei(" + s.Id + ")", list);
            Assert.Contains("goprint('" + s.No + "')", list);
            string detail = Act(s, "detail");
            Assert.Contains("商品" + s.U, detail);
            // Each detail row ends with the line's 备注 after a non-breaking space.
            Assert.Contains("<td>&nbsp;行备注" + s.U + "</td></tr>", detail);
            Assert.Contains("合计:", detail);
        }

        [Theory, InlineData("sell", "backfactory"), InlineData("buy", "sellback")]
        public void DeleteOldRemovesSlipsOlderThan90Days(string oldKind, string recentKind)
        {
            Slip old = Make(oldKind), recent = Make(recentKind);
            // Backdates the old slip by 120 days, past the 90-day limit. The delete action takes
            // no id and removes slips by age.
            web.Exec("update " + old.K[2] + " set 制单时间='" + DateTime.Now.AddDays(-120).ToString("yyyy-MM-dd") + "' where id=" + old.Id);
            Assert.Contains("删除成功", web.Get(old.K[1] + "?type=delete"));
            Assert.Equal(0, Convert.ToInt32(web.Scalar("select count(*) from " + old.K[2] + " where id=" + old.Id)));
            // recent shares old's table (receipts or expense), so once the old slip is gone
            // nothing over 90 days is left there.
            Assert.Contains("没有超过90天的数据", web.Get(recent.K[1] + "?type=delete"));
            Assert.Equal(1, Convert.ToInt32(web.Scalar("select count(*) from " + recent.K[2] + " where id=" + recent.Id)));
        }

        /// <summary>
        /// paid is the bank change and stock the stock change. Purchases and sales returns bring 48
        /// pieces in and pay 60 out; sales and purchase returns ship 48 out and take 60 in.
        /// category is the 账务类别 of the account row.
        /// </summary>
        [Theory, InlineData("buy", -60, 48, 6), InlineData("sellback", -60, 48, 4), InlineData("sell", 60, -48, 3), InlineData("backfactory", 60, -48, 5)]
        public void ApproveMovesStockBankAndBalanceOnce(string kind, double paid, double stock, int category)
        {
            var s = Make(kind);
            Assert.Contains("审核成功!", Act(s, "shenhe"));
            // A second approve is refused, so nothing moves twice.
            Assert.Contains("已经审核过了!", Act(s, "shenhe"));
            Assert.Equal(1, State(s));
            Assert.Equal(1000 + paid, Bank(s));
            Assert.Equal(stock, Stock(s));
            // 100 − 60 = 40 stays owed for every kind.
            Assert.Equal(40, Due(s));
            Assert.Equal(paid, Num("select 金额 from account where 状态=1 and 账务类别=" + category + " and 单号='" + s.No + "'"));
            if (kind == "buy") Assert.Equal(25, Num("select 最近采购价 from buyHistory where 单位=12 and 商品ID=" + s.Product));
            if (kind == "sell") Assert.Equal(25, Num("select 最近售价 from history where 单位=12 and 来往单位ID=" + s.Supplier));
            // Only an approved slip offers hongchong in the list.
            Assert.Contains("hongchong(" + s.Id + ")", List(s, "单号", s.No));
        }

        [Theory, InlineData("buy"), InlineData("sellback"), InlineData("sell"), InlineData("backfactory")]
        public void VoidAndReverseUndoTheApproval(string kind)
        {
            // v is voided while still new. s is approved and then reversed, which puts the bank
            // back at 1000 and the stock and the balance back at 0.
            var v = Make(kind);
            Assert.Contains("作废成功!", Act(v, "zuofei"));
            Assert.Equal(2, State(v));
            Assert.Contains("_sh2.gif", List(v, "单号", v.No));

            var s = Make(kind);
            Act(s, "shenhe");
            Assert.Contains("红冲成功!", Act(s, "hongchong"));
            Assert.Equal(3, State(s));
            Assert.Equal(1000, Bank(s));
            Assert.Equal(0, Stock(s));
            Assert.Equal(0, Due(s));
            // Reversing also sets the account row's 状态 to 3.
            Assert.Equal(3, Num("select 状态 from account where 单号='" + s.No + "'"));
            string list = List(s, "单号", s.No);
            Assert.Contains("_sh3.gif", list);
            Assert.DoesNotContain("hongchong(" + s.Id + ")", list);
        }

        [Theory, InlineData("buy"), InlineData("sellback"), InlineData("sell"), InlineData("backfactory")]
        public void PrintFillsTheChosenOrDefaultTemplate(string kind)
        {
            var s = Make(kind);
            // The print page opens with a template list that already has an option.
            Assert.Matches("<select name=\"templateList\"[^>]*>\\s*<option value=\"\\d+\">", web.Get(s.K[6] + "?listNum=" + s.No));
            string sheet = web.Get(s.K[6] + "?type=refresh&template=&listNum=" + s.No);
            Assert.Contains("单号：" + s.No, sheet);
            Assert.Contains("<td>商品" + s.U + "</td>", sheet);
            Assert.Contains("<td>行备注" + s.U + "</td>", sheet);
            Assert.Contains("结算账户：银行" + s.U, sheet);
            // The total of 100 written in Chinese capital numerals.
            Assert.Contains("壹佰零拾零元", sheet);
            // In a custom template, {list_…} takes a header field, the start/end_读取数据 block
            // repeats per detail line with {detail_…}, and {statistics_总金额} gives the total. The
            // output is therefore exactly [No]<4.00>￥100.00.
            int t = web.Insert("template", "单据类型,模板名称,模板内容", "'" + s.K[7] + "','试" + s.U + "','[{list_单号}]{start_读取数据}<{detail_数量}>{end_读取数据}{statistics_总金额}'");
            try { Assert.Equal("[" + s.No + "]<4.00>￥100.00", web.Get(s.K[6] + "?type=refresh&template=" + t + "&listNum=" + s.No)); }
            finally { web.Exec("delete from template where id=" + t); }
        }

        [Theory, InlineData("buy"), InlineData("sellback"), InlineData("sell"), InlineData("backfactory")]
        public void ExportWritesTheTickedSlips(string kind)
        {
            Slip a = Make(kind), b = Make(kind);
            // b's clerk is another user than its maker
            int clerk = web.Insert("users", "账号", "'业务" + b.U + "'");
            web.Exec("update " + b.K[2] + " set 业务员=" + clerk + " where id=" + b.Id);
            // Both ids are ticked. The 单号 column is found by name and the numbers are compared
            // sorted, so the test doesn't depend on row order.
            var sheet = new HSSFWorkbook(new MemoryStream(web.GetBytes(a.K[8] + a.Id + "," + b.Id))).GetSheetAt(0);
            var head = sheet.GetRow(0);
            Assert.Equal("id", head.GetCell(0).StringCellValue);
            int no = Enumerable.Range(0, head.LastCellNum).First(i => head.GetCell(i).StringCellValue == "单号");
            var nos = Enumerable.Range(1, sheet.LastRowNum).Select(r => sheet.GetRow(r).GetCell(no).StringCellValue).OrderBy(x => x);
            Assert.Equal(new[] { a.No, b.No }.OrderBy(x => x), nos);
        }

        [Fact]
        public void SalesReturnExportLeavesPurchasesOut()
        {
            Slip buy = Make("buy"), back = Make("sellback");
            // Both slips live in receipts, but only the sales return is written: the header plus
            // one row.
            var sheet = new HSSFWorkbook(new MemoryStream(web.GetBytes("plugins/sellback2Excel.aspx?id=" + buy.Id + "," + back.Id))).GetSheetAt(0);
            Assert.Equal(1, sheet.LastRowNum);
            Assert.Equal(back.Id.ToString(), sheet.GetRow(1).GetCell(0).StringCellValue);
        }

        [Fact]
        public void ListsWorkWhen单号IsNotAVisibleColumn()
        {
            Slip buy = Make("buy"), back = Make("backfactory");
            // Hiding 单号 in TableSet must not drop the print link, which still needs the number.
            // finally shows the column again.
            web.Exec("update TableSet set 是否显示=0 where 字段名='单号' and 表名 in ('receipts','expense')");
            try
            {
                Assert.Contains("goprint('" + buy.No + "')", List(buy, "往来单位", "单位" + buy.U));
                Assert.Contains("goprint('" + back.No + "')", List(back, "往来单位", "单位" + back.U));
            }
            finally { web.Exec("update TableSet set 是否显示=1 where 字段名='单号' and 表名 in ('receipts','expense')"); }
        }

        [Fact]
        public void SearchByProductDateAndState()
        {
            var s = Make("sell");
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            // A search by product name with today as both start and end finds the slip, and a past
            // month doesn't.
            Assert.EndsWith("<RecordCount>1", List(s, "商品名称", "商品" + s.U, today, today));
            Assert.EndsWith("<RecordCount>0", List(s, "商品名称", "商品" + s.U, "2001-01-01", "2001-01-31"));
            // 状态 0 finds the new slip and 1 doesn't.
            Assert.Contains("goprint('" + s.No + "')", List(s, "状态", "0"));
            Assert.DoesNotContain("goprint('" + s.No + "')", List(s, "状态", "1"));
        }

        [Fact]
        public void BadIdsAndStrangersChangeNothing()
        {
            var s = Make("sellback");
            // Id "x" makes approve and void fail with a message, and the state stays 0.
            Assert.Contains("审核失败!", Act(s, "shenhe", "x"));
            Assert.Contains("作废失败!", Act(s, "zuofei", "x"));
            Assert.Equal(0, State(s));
            var stranger = web.Anonymous();
            // A stranger's approve and export get the login message and change nothing.
            Assert.Contains("还没登录", stranger.Get(s.K[1] + "?type=shenhe&id=" + s.Id));
            Assert.Contains("还没登录", stranger.Get(s.K[8] + s.Id));
            Assert.Equal(0, State(s));
        }

        [Fact]
        public void PurchaseApproveVoidAndReverseNeedTheirRights()
        {
            Slip s = Make("buy"), a = Make("buy");
            Act(a, "shenhe");
            // Group 1 must hold all three purchase rights before WithoutRights takes them away for
            // the body. a is approved first, so hongchong has an approved slip to refuse.
            Assert.Equal(3, Convert.ToInt32(web.Scalar("select count(*) from UserPower where GroupID=1 and PowerContent in ('采购-审核','采购-作废','采购-红冲')")));
            web.WithoutRights(() =>
            {
                Assert.Contains("您没有这个权限!", Act(s, "shenhe"));
                Assert.Contains("您没有这个权限!", Act(s, "zuofei"));
                Assert.Contains("您没有这个权限!", Act(a, "hongchong"));
                Assert.Equal(new[] { 0, 1 }, new[] { State(s), State(a) });
                // a already shows the payment made at approval: 1000 − 60 = 940.
                Assert.Equal(new double[] { 1000, 940 }, new[] { Bank(s), Bank(a) });
            }, "采购-审核", "采购-作废", "采购-红冲");
        }

        [Theory, InlineData("buy"), InlineData("sellback")]
        public void ReverseOnlyApprovedAndVoidOnlyUnapprovedSlips(string kind)
        {
            var s = Make(kind);
            Act(s, "shenhe");
            Act(s, "hongchong");
            // A second reverse fails, and the amounts stay at their reversed values.
            Assert.Contains("红冲失败!", Act(s, "hongchong"));
            Assert.Equal(new double[] { 1000, 0, 0 }, new[] { Bank(s), Stock(s), Due(s) });

            var u = Make(kind);
            Assert.Contains("红冲失败!", Act(u, "hongchong"));
            Assert.Equal(0, State(u));
            Assert.Equal(1000, Bank(u));

            var a = Make(kind);
            Act(a, "shenhe");
            Assert.Contains("作废失败!", Act(a, "zuofei"));
            Assert.Equal(1, State(a));
            Assert.Equal(940, Bank(a));

            // paid more than the deal: the partner's balance goes below zero and back
            var p = Make(kind);
            // Paying 150 against 100 leaves a balance of 100 − 150 = −50, which reverse brings
            // back to 0. receipts is named directly because both kinds of this theory use it.
            web.Exec("update receipts set 付款金额=150 where id=" + p.Id);
            Act(p, "shenhe");
            Assert.Equal(-50, Due(p));
            Assert.Contains("红冲成功!", Act(p, "hongchong"));
            Assert.Equal(0, Due(p));
        }

        [Fact]
        public void PurchaseListDetailAndSearchFieldsShowStoredTextAsText()
        {
            var s = Make("buy");
            web.Exec("update receipts set 备注='A<b>&' where id=" + s.Id);
            web.Exec("update supplier set 全称='单位" + s.U + "<b>&' where id=" + s.Supplier);
            web.Exec("update receiptsDetail set 商品名称='商品" + s.U + "<i>' where 单据编号='" + s.No + "'");
            string list = List(s, "单号", s.No);
            Assert.Contains(">A&lt;b&gt;&amp;<", list);
            Assert.Contains(">单位" + s.U + "&lt;b&gt;&amp;<", list);
            Assert.Contains("商品" + s.U + "&lt;i&gt;", Act(s, "detail"));
            // A display name with markup must be encoded in the search-field options. finally
            // restores it.
            web.Exec("update TableSet set 显示名='备注<b>' where 表名='receipts' and 字段名='备注'");
            try { Assert.Contains(">备注&lt;b&gt;</option>", web.Get(s.K[1] + "?type=getSelect")); }
            finally { web.Exec("update TableSet set 显示名='备注' where 表名='receipts' and 字段名='备注'"); }
        }

        [Theory, InlineData("sell"), InlineData("backfactory")]
        public void SalesAndReturnSlipsReverseOnlyApprovedAndVoidOnlyNew(string kind)
        {
            var s = Make(kind);
            Assert.Contains("红冲失败!", Act(s, "hongchong"));
            Assert.Equal(0, State(s));
            Assert.Equal(1000, Bank(s));
            Act(s, "shenhe");
            Assert.Contains("作废失败!", Act(s, "zuofei"));
            Assert.Equal(1, State(s));
            Assert.Contains("红冲成功!", Act(s, "hongchong"));
            Assert.Contains("红冲失败!", Act(s, "hongchong"));
            Assert.Equal(3, State(s));
            Assert.Equal(1000, Bank(s));
            Assert.Equal(0, Stock(s));
            Assert.Equal(0, Due(s));
            // Reversing also brings the stock row's 历史数量 and 历史金额 back to 0.
            Assert.Equal(0, Num("select 历史数量 from stock where 商品ID=" + s.Product));
            Assert.Equal(0, Num("select 历史金额 from stock where 商品ID=" + s.Product));
        }

        [Theory, InlineData("sell"), InlineData("backfactory")]
        public void SalesAndReturnListsEncodeStoredText(string kind)
        {
            var s = Make(kind);
            // expense is named directly because both kinds of this theory use it.
            web.Exec("update expenseDetail set 商品名称='A<b>&',备注='A<b>&' where 单据编号='" + s.No + "'");
            web.Exec("update expense set 备注='A<b>&' where id=" + s.Id);
            web.Exec("update supplier set 全称='A<b>&" + s.U + "' where id=" + s.Supplier);
            string detail = Act(s, "detail");
            Assert.Contains("&nbsp;A&lt;b&gt;&amp;</td>", detail);
            Assert.DoesNotContain("A<b>&", detail);
            string list = List(s, "单号", s.No);
            Assert.Contains("A&lt;b&gt;&amp;" + s.U, list);
            Assert.Contains(">A&lt;b&gt;&amp;</div>", list);
            Assert.DoesNotContain("A<b>&", list);
        }

        [Theory, InlineData("buy"), InlineData("sell")]
        public void PrintShowsStoredTextAsText(string kind)
        {
            var s = Make(kind);
            web.Exec("update " + s.K[2] + " set 备注='A<b>&' where id=" + s.Id);
            web.Exec("update " + s.K[2] + "Detail set 商品名称='C<d>&' where 单据编号='" + s.No + "'");
            // The template prints only 备注 and the line names, so the whole output is both values
            // encoded.
            int t = web.Insert("template", "单据类型,模板名称,模板内容", "'" + s.K[7] + "','试" + s.U + "','{list_备注}{start_读取数据}{detail_商品名称}{end_读取数据}'");
            try { Assert.Equal("A&lt;b&gt;&amp;C&lt;d&gt;&amp;", web.Get(s.K[6] + "?type=refresh&template=" + t + "&listNum=" + s.No)); }
            finally { web.Exec("delete from template where id=" + t); }
        }
    }
}
