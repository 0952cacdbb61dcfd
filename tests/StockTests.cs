/*
 * Integration tests drive the stock pages of the running web app through the shared WebFixture.
 * They seed depots, products, units and stock rows straight into the database, call the pages over
 * HTTP, and then check both the returned markup and the rows left behind. Every seeded name, code
 * and remark ends in U, so searches and Slip lookups match only this run's rows. List, Add and Row
 * build the encoded requests for listings and new transfers. Tests that change config flags or
 * insert blocking slips undo that in finally blocks, so the other tests in the "web" collection
 * see the usual state.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>Stock query, stock transfers (new, list, approve, void, reverse, detail, delete old, print), the low-stock warning and their Excel exports.</summary>
    [Collection("web")]
    public class StockTests
    {
        /// <summary>
        /// Supplied by xUnit from the "web" collection fixture, so all test classes in that
        /// collection share one session and one database.
        /// </summary>
        readonly WebFixture web;
        public StockTests(WebFixture web) { this.web = web; }

        /// <summary>
        /// Hex tick count taken once per class load, so reruns against the same database never
        /// reuse a name.
        /// </summary>
        static readonly string U = DateTime.Now.Ticks.ToString("x");
        /// <summary>
        /// Common prefix of every listing request: type=refresh, empty start and end dates and a
        /// fixed, already URL-encoded dateType.
        /// </summary>
        const string R = "type=refresh&startDate=&endDate=&dateType=%E5%88%B6%E5%8D%95%E6%97%A5%E6%9C%9F";


        /// <summary>
        /// Insert returns the new row id, which the tests pass on as the depot id in stock rows,
        /// transfer heads and tree searches.
        /// </summary>
        int Depot(string name) { return web.Insert("depot", "全称,编码", "N'" + name + U + "','D'"); }

        // units 个 (default, 编码 A+code) and 箱 (12, 编码 B+code); stock in depot: 数量 and 历史 at 5 each
        int Product(string name, string code, int depot, double count)
        {
            // Each product gets its own class, so deleting one product never leaves another
            // product's class empty.
            int cls = web.Insert("productclass", "全称,上级", "N'类" + U + "',0");
            int id = web.Insert("product", "商品名称,拼音码,商品类别", "N'" + name + U + "','py'," + cls);
            // The barcodes are T or X plus code plus U, and the 编码 values are A or B plus code
            // plus U; tests find a unit by 编码, so Product("调", "t1", ...) gives the box unit
            // 'Bt1'+U.
            web.Exec("insert into unit (UID,默认单位,单位名称,换算比率,条形码,编码,规格) values (" + id + ",1,N'个',1,'T" + code + U + "','A" + code + U + "',N'大'),("
                + id + ",0,N'箱',12,'X" + code + U + "','B" + code + U + "',N'12个')");
            // 历史金额 is count*5, so the average cost is 5 per 个: a count of 10 gives 50, and
            // loadproduct then shows 5.00.
            web.Insert("stock", "商品ID,仓库,数量,历史数量,历史金额", id + "," + depot + "," + count + "," + count + "," + count * 5);
            return id;
        }

        string List(string page, string whereName, string where, string paging = "pagesize=15&page=1")
        {
            // whereName and where are escaped once here; paging defaults to page 1 of 15 rows.
            return web.Get(page + "?" + R + "&" + paging + "&whereName=" + Uri.EscapeDataString(whereName) + "&where=" + Uri.EscapeDataString(where));
        }

        // addflitting's addStr: head θ-joined, Φ, rows (θ-joined cells) τ-joined; the page decodes it twice
        string Add(string budan, string no, string user, int from, int to, string remark, params string[] rows)
        {
            // The head cells in order are: number, today's date, number again, the budan flag,
            // "1", user, from depot, to depot and remark; a depot id of 0 becomes an empty cell,
            // which the page refuses.
            string head = string.Join("θ", no, DateTime.Now.ToString("yyyy-MM-dd"), no, budan, "1", user, from > 0 ? from.ToString() : "", to > 0 ? to.ToString() : "", remark);
            return web.Get("stock/addflitting.aspx?type=add&addStr=" + Uri.EscapeDataString(Uri.EscapeDataString(head + "Φ" + string.Join("τ", rows))));
        }

        static string Row(string code, double ratio, double cost, double price, double count, int product, string remark = "备注")
        {
            // The cells are code, "T", "品", ratio, "规格", cost, price, count, "0", remark and
            // product id; ratio times count is the quantity in 个, so Row("Bm1", 12, 60, 60, 2, p)
            // moves 24.
            return string.Join("θ", code, "T", "品", ratio, "规格", cost, price, count, "0", remark, product);
        }

        /// <summary>
        /// Remarks carry U, so each remark used by a test names exactly one slip.
        /// </summary>
        int Slip(string remark) { return Convert.ToInt32(web.Scalar("select id from flitting where 备注='" + remark + "'")); }


        [Fact]
        public void Stock_query_lists_per_depot_and_search_pages_shows_purchase_price_by_permission_and_deletes()
        {
            int d = Depot("库仓");
            // 24 and 6 in one depot: the first fills exactly two boxes, and both names contain 库
            // for the name search.
            int p1 = Product("库甲", "s1", d, 24), p2 = Product("库乙", "s2", d, 6);
            string all = List("stock/stock.aspx", "商品ID", "库");
            Assert.Contains("箱(12)", all);
            Assert.Contains(">2.00<", all); // 24 个 as 箱
            Assert.Contains("平均:", all);
            // As asserted, the record count comes out at 2 per matched stock row: 4 for the two
            // products here, 2 for one product below.
            Assert.EndsWith("<RecordCount>4", List("stock/stock.aspx", "仓库", "库仓" + U));
            Assert.EndsWith("<RecordCount>2", List("stock/stock.aspx", "cθ商品ID", d + "θ库乙" + U));
            // With 2 counted per row, page 2 of size 2 holds only the second product.
            string page2 = List("stock/stock.aspx", "仓库", "库仓" + U, "pagesize=2&page=2");
            Assert.Contains("库乙" + U, page2);
            Assert.DoesNotContain("库甲" + U, page2);
            // The page with no type renders the depot tree, with a select call for each depot.
            Assert.Contains("treeSelect2(" + d + ")", web.Get("stock/stock.aspx"));

            // With the 库存查询-进货价 right taken away, the listing still loads but shows the refusal
            // text where the purchase price would be.
            web.WithoutRights(() => Assert.Contains("你没权查看进货价", List("stock/stock.aspx", "仓库", "库仓" + U)), "库存查询-进货价");

            // the ticked rows are stock rows: their products go; deleting needs the products' delete right
            int s2 = Convert.ToInt32(web.Scalar("select id from stock where 商品ID=" + p2));
            // The refusal must come from the product delete right, not a stock right, and the
            // product must stay.
            web.WithoutRights(() => Assert.Contains("您没有这个权限!", web.Get("stock/stock.aspx?type=delete&deleteID=" + s2)), "产品基本信息-删除");
            Assert.Equal(1, web.Scalar("select count(*) from product where id=" + p2));
            Assert.Contains("删除成功!受影响数据1条。", web.Get("stock/stock.aspx?type=delete&deleteID=" + s2));
            // A successful delete takes the product's unit rows along with the product.
            Assert.Equal(0, web.Scalar("select count(*) from unit where uid=" + p2));
            Assert.Equal(1, web.Scalar("select count(*) from product where id=" + p1));
        }

        [Fact]
        public void Depot_tree_and_quantity_search_a_row_with_no_history_and_transfer_search_by_depot()
        {
            int a = Depot("树出"), b = Depot("树入");
            int p = Product("树", "d1", a, 4);
            // Zeroing the history leaves an average cost of 0/0; the tree listing must still
            // render its 平均: line.
            web.Exec("update stock set 历史数量=0,历史金额=0 where 商品ID=" + p);
            // whereName "c" with a depot id is the tree click: it lists that depot's stock.
            string tree = List("stock/stock.aspx", "c", a.ToString());
            Assert.Contains("树" + U, tree);
            Assert.Contains("平均:", tree);
            Assert.EndsWith("<RecordCount>2", tree);
            // A quantity search for 3 finds nothing when the only row holds 4.
            Assert.EndsWith("<RecordCount>0", List("stock/stock.aspx", "cθ数量", a + "θ3"));
            Add("false", "", "1", a, b, "树" + U, Row("Ad1", 1, 5, 5, 1, p));
            // The transfer list, searched by target depot name, shows the approve button for the
            // unapproved slip.
            Assert.Contains("onclick=\"shenhe(" + Slip("树" + U) + ");\"", List("stock/flitting.aspx", "调入仓库", "树入" + U));
        }

        [Fact]
        public void New_transfer_loads_products_saves_with_a_number_and_refuses_missing_depots_or_clerk()
        {
            int a = Depot("出"), b = Depot("入");
            int p = Product("调", "t1", a, 10);
            // loadproduct is called with the box unit's id, so the row must come back with the
            // product id and box ratio 12 selected.
            int box = Convert.ToInt32(web.Scalar("select id from unit where 编码='Bt1" + U + "'"));
            // The reply is script text with escaped markup; Regex.Unescape turns it back into
            // plain HTML for the checks.
            string rows = Regex.Unescape(web.Get("stock/addflitting.aspx?type=loadproduct&depot=" + a + "&productID=" + box));
            Assert.Contains("dataID=\"" + p + "\"", rows);
            Assert.Contains("<option class=\"sl\" value=\"12\"", rows);
            // The cost is 历史金额 over 历史数量: 50 / 10 = 5.00.
            Assert.Contains("class=\"_money1\" data=\"5.00\"", rows);

            // A to-depot of 0 sends an empty cell, which is refused before anything is saved.
            Assert.Contains("调出调入仓库不能为空!", Add("false", "", "1", a, 0, "n" + U, Row("c", 1, 5, 5, 1, p)));
            Assert.Contains("业务员不能为空!", Add("false", "", "", a, b, "n" + U, Row("c", 1, 5, 5, 1, p)));
            // 2 boxes of 12 plus 3 singles: two detail rows keyed by the generated 单号.
            Assert.Contains("调拨成功!", Add("false", "", "1", a, b, "新" + U, Row("Bt1", 12, 60, 61, 2, p), Row("At1", 1, 5, 5, 3, p)));
            var slip = web.Table("select 单号,状态 from flitting where 备注='新" + U + "'").Rows[0];
            Assert.StartsWith("DB-" + DateTime.Now.ToString("yyyyMMdd") + "-", (string)slip["单号"]);
            Assert.Equal(0, slip["状态"]);
            Assert.Equal(2, web.Scalar("select count(*) from flittingDetail where 单据编号='" + slip["单号"] + "'"));

            // a slip entered by hand that took the next number: the numbered slip is refused, not saved twice
            string no = (string)slip["单号"], next = no.Substring(0, no.Length - 4) + (int.Parse(no.Substring(no.Length - 4)) + 1).ToString("0000");
            Assert.Contains("调拨成功!", Add("true", next, "1", a, b, "占" + U, Row("At1", 1, 5, 5, 1, p)));
            // The finally block removes the blocking slip and its details whether or not the
            // assert holds, so the numbering is free again for later tests.
            try { Assert.Contains("已经存在这个编号!", Add("false", "", "1", a, b, "重" + U, Row("At1", 1, 5, 5, 1, p))); }
            finally { web.Exec("delete from flitting where 单号='" + next + "'"); web.Exec("delete from flittingDetail where 单据编号='" + next + "'"); }
            Assert.Equal(0, web.Scalar("select count(*) from flitting where 备注='重" + U + "'"));

            // With budan "true" the typed number is stored as given, and the same typed number a
            // second time is refused.
            Assert.Contains("调拨成功!", Add("true", "BD" + U, "1", a, b, "补" + U, Row("At1", 1, 5, 5, 1, p)));
            Assert.Equal("BD" + U, web.Scalar("select 单号 from flitting where 备注='补" + U + "'"));
            Assert.Contains("已经存在这个编号!", Add("true", "BD" + U, "1", a, b, "补2" + U, Row("At1", 1, 5, 5, 1, p)));
        }

        [Fact]
        public void With_direct_approve_and_print_the_new_slip_is_approved_and_printed()
        {
            int a = Depot("直出"), b = Depot("直入");
            int p = Product("直", "z1", a, 10);
            // Both flags are reset in finally right after the single Add, so a failure cannot
            // leave them on for other tests.
            web.Exec("update config set 直接审核=1,直接打印=1");
            string reply;
            try { reply = Add("false", "", "1", a, b, "直" + U, Row("Az1", 1, 5, 5, 4, p)); }
            finally { web.Exec("update config set 直接审核=0,直接打印=0"); }
            int id = Slip("直" + U);
            // The reply carries script that approves through the auto URL and then prints the
            // report for the slip's number.
            Assert.Contains("url: 'flitting.aspx?type=shenhe&auto=auto&id='+" + id + ",", reply);
            Assert.Contains("LODOP.PRINTA();", reply);
            Assert.Contains("../reports/flitting.aspx?type=refresh&listNum=" + web.Scalar("select 单号 from flitting where id=" + id), reply);
            // Calling that auto URL returns an empty body but approves the slip: 状态 becomes 1, and
            // depot a drops from 10 to 6.
            Assert.Equal("", web.Get("stock/flitting.aspx?type=shenhe&auto=auto&id=" + id).Trim());
            Assert.Equal(1, web.Scalar("select 状态 from flitting where id=" + id));
            Assert.Equal(6.0, web.Scalar("select 数量 from stock where 商品ID=" + p + " and 仓库=" + a));
        }

        [Fact]
        public void Transfer_list_detail_approve_void_reverse_and_delete_old()
        {
            int a = Depot("甲仓"), b = Depot("乙仓");
            int p = Product("移", "m1", a, 100);
            // 24 + 4 = 28 个 out of 100; the price total is 2*60 + 4*5.5 = 142, and the cost total
            // is 2*60 + 4*5 = 140.
            Add("false", "", "1", a, b, "移列" + U, Row("Bm1", 12, 60, 60, 2, p), Row("Am1", 1, 5, 5.5, 4, p));
            Add("false", "", "1", a, b, "废列" + U, Row("Am1", 1, 5, 5, 1, p));
            int id = Slip("移列" + U), v = Slip("废列" + U);
            string day = DateTime.Now.ToString("yyyy-MM-dd");
            // Both slips match "列"+U; with one row per page, page 2 holds the 移列 slip, so the 废列
            // slip added later comes first.
            string list = web.Get("stock/flitting.aspx?type=refresh&startDate=" + day + "&endDate=" + day + "&dateType=%E5%88%B6%E5%8D%95%E6%97%A5%E6%9C%9F&whereName=%E5%A4%87%E6%B3%A8&where=" + Uri.EscapeDataString("列" + U) + "&pagesize=1&page=2");
            Assert.Contains("onclick=\"shenhe(" + id + ");\"", list);
            Assert.EndsWith("<RecordCount>2", list);
            string detail = web.Get("stock/flitting.aspx?type=detail&id=" + id);
            Assert.Contains("<td>&nbsp;箱</td>", detail);
            // The total count is 2 + 4 = 6; the margin is (60-60)*2 + (5.5-5)*4 = ￥2.00.
            Assert.Contains("合计:</td><td>&nbsp;6</td><td>&nbsp;￥2.00", detail);

            Assert.Contains("审核成功!", web.Get("stock/flitting.aspx?type=shenhe&id=" + id));
            // A second approve is refused, so stock moves only once.
            Assert.Contains("已经审核过了!", web.Get("stock/flitting.aspx?type=shenhe&id=" + id));
            var st = web.Table("select 仓库,数量,历史金额 from stock where 商品ID=" + p + " order by 仓库");
            // Depot a goes 100 → 72 and 500 → 358; depot b goes to 28 and 142. The amount moved
            // follows the price total, 142, not the cost total.
            Assert.Equal(new object[] { a, 72.0, 358.0 }, st.Rows[0].ItemArray);
            Assert.Equal(new object[] { b, 28.0, 142.0 }, st.Rows[1].ItemArray);
            Assert.Contains("onclick=\"hongchong(" + id + ");\"", List("stock/flitting.aspx", "状态", "1"));
            // Voiding works only on an unapproved slip, and reversing only on an approved one;
            // both wrong-state calls leave 状态 at 1.
            Assert.Contains("作废失败!", web.Get("stock/flitting.aspx?type=zuofei&id=" + id));
            Assert.Contains("红冲失败!", web.Get("stock/flitting.aspx?type=hongchong&id=" + v));
            Assert.Equal(1, web.Scalar("select 状态 from flitting where id=" + id));

            Assert.Contains("作废成功!", web.Get("stock/flitting.aspx?type=zuofei&id=" + v));
            Assert.Contains("红冲成功!", web.Get("stock/flitting.aspx?type=hongchong&id=" + id));
            Assert.Equal(2, web.Scalar("select 状态 from flitting where id=" + v));
            Assert.Equal(3, web.Scalar("select 状态 from flitting where id=" + id));
            // Reversing restores both depots to their state before approval: 100 in a, 0 in b.
            Assert.Equal(100.0, web.Scalar("select 数量 from stock where 商品ID=" + p + " and 仓库=" + a));
            Assert.Equal(0.0, web.Scalar("select 数量 from stock where 商品ID=" + p + " and 仓库=" + b));
            // A reversed slip (状态 3) cannot be reversed again, and the stock stays unchanged.
            Assert.Contains("红冲失败!", web.Get("stock/flitting.aspx?type=hongchong&id=" + id));
            Assert.Equal(100.0, web.Scalar("select 数量 from stock where 商品ID=" + p + " and 仓库=" + a));

            // Slips dated 100 and 80 days back: a delete with no ids removes the older one and
            // keeps the newer one, so the cutoff falls between them.
            web.Exec("insert into flitting (单号,制单日期,状态) values ('OLD" + U + "','" + DateTime.Now.AddDays(-100).ToString("yyyy-MM-dd") + "',0)");
            web.Exec("insert into flitting (单号,制单日期,状态) values ('NEW" + U + "','" + DateTime.Now.AddDays(-80).ToString("yyyy-MM-dd") + "',0)");
            Assert.Contains("删除成功!", web.Get("stock/flitting.aspx?type=delete"));
            Assert.Equal(0, web.Scalar("select count(*) from flitting where 单号='OLD" + U + "'"));
            Assert.Equal(1, web.Scalar("select count(*) from flitting where 单号='NEW" + U + "'"));
        }

        [Fact]
        public void Print_fills_the_transfer_template()
        {
            int a = Depot("印出"), b = Depot("印入");
            int p = Product("印", "p1", a, 10);
            Add("true", "PR" + U, "1", a, b, "印" + U, Row("Bp1", 12, 60, 66, 2, p));
            // Without type the print page shows the template's name; with type=refresh and an
            // empty template it fills the default sheet.
            Assert.Contains("默认库存调拨单", web.Get("reports/flitting.aspx?listNum=PR" + U));
            string sheet = web.Get("reports/flitting.aspx?type=refresh&template=&listNum=PR" + U);
            Assert.Contains("单号：PR" + U, sheet);
            Assert.Contains("调出仓库：印出" + U, sheet);
            // The margin cell is (66-60)*2 = ￥12.00, which the sheet also writes out in words.
            Assert.Contains("<td>箱</td><td>规格</td><td>￥60.00</td><td>￥66.00</td><td>2.00</td><td>￥12.00</td>", sheet);
            Assert.Contains("差价大写：壹拾贰元", sheet);
        }

        [Fact]
        public void Stored_text_comes_back_encoded_in_the_stock_lists_the_transfer_pages_and_print()
        {
            int a = Depot("码出"), b = Depot("码入");
            // The product name holds markup characters; the stock of 2 also puts it on the
            // low-stock list.
            int p = Product("A<b>&", "e1", a, 2);
            Assert.Contains(">A&lt;b&gt;&amp;" + U + "<", List("stock/stock.aspx", "商品ID", "&" + U));
            Assert.Contains(">A&lt;b&gt;&amp;" + U + "<", List("stock/flittingwarn.aspx", "商品名", "&" + U));
            string unit = web.Scalar("select id from unit where 编码='Ae1" + U + "'").ToString();
            // The loadproduct reply is script-escaped, so it is unescaped before the encoded name
            // is checked.
            Assert.Contains("cutLen\">A&lt;b&gt;&amp;" + U + "<", Regex.Unescape(web.Get("stock/addflitting.aspx?type=loadproduct&depot=" + a + "&productID=" + unit)));
            // Both the row remark and the slip remark carry markup, to check the detail page, the
            // list and the print sheet.
            Add("true", "EN" + U, "1", a, b, "码<i>" + U, Row("Ae1", 1, 5, 5, 1, p, "R<i>&"));
            Assert.Contains("<td>&nbsp;R&lt;i&gt;&amp;</td>", web.Get("stock/flitting.aspx?type=detail&id=" + Slip("码<i>" + U)));
            Assert.Contains(">码&lt;i&gt;" + U + "<", List("stock/flitting.aspx", "单号", "EN" + U));
            string sheet = web.Get("reports/flitting.aspx?type=refresh&template=&listNum=EN" + U);
            Assert.Contains("<td>R&lt;i&gt;&amp;</td>", sheet);
            Assert.Contains("备注：码&lt;i&gt;" + U + "<", sheet);
        }

        [Fact]
        public void Low_stock_warning_lists_products_below_three()
        {
            int d = Depot("警");
            // 2 is below three and 30 is not; the depot name keeps other runs' products out of the
            // count.
            Product("少", "w1", d, 2);
            Product("多", "w2", d, 30);
            string list = List("stock/flittingwarn.aspx", "所在仓库", "警" + U);
            Assert.Contains("少" + U, list);
            Assert.DoesNotContain("多" + U, list);
            Assert.EndsWith("<RecordCount>1", list);
        }

        [Fact]
        public void Exports_of_stock_transfers_and_low_stock_rows_open_as_xls()
        {
            int a = Depot("导出"), b = Depot("导入");
            int p = Product("导", "x1", a, 2);
            int s = Convert.ToInt32(web.Scalar("select id from stock where 商品ID=" + p));
            Add("true", "XL" + U, "1", a, b, "导" + U, Row("Ax1", 1, 5, 5, 1, p));
            // The stock export takes a stock row id, not a product id; the fixture's Xls turns the
            // bytes into rows of cell strings.
            var stock = WebFixture.Xls(web.GetBytes("plugins/stock.aspx?name=stock&id=" + s));
            Assert.Equal("application/vnd.ms-excel", web.ContentType);
            Assert.Contains(stock, r => r.Contains("导" + U) && r.Contains("2.00") && r.Contains("导出" + U));
            var flitting = WebFixture.Xls(web.GetBytes("plugins/flitting2Excel.aspx?name=flitting&id=" + Slip("导" + U)));
            // A slip saved without approval exports as 未审核, even with a typed number.
            Assert.Contains(flitting, r => r.Contains("XL" + U) && r.Contains("导出" + U) && r.Contains("未审核"));
            var warn = WebFixture.Xls(web.GetBytes("plugins/flittingwarn.aspx?name=flittingwarn&id=" + s));
            Assert.Equal(new[] { "id", "商品名", "条形码", "编码", "所在仓库", "数量" }, warn[0]);
            // The quantity exports as "2", while the stock export shows 2.00.
            Assert.Equal(new[] { s.ToString(), "导" + U, "Tx1" + U, "Ax1" + U, "导出" + U, "2" }, warn[1]);
            // A name other than stock is refused by the stock export page.
            Assert.Contains("您没有这个权限!", web.Get("plugins/stock.aspx?name=other&id=" + s));
        }
    }
}
