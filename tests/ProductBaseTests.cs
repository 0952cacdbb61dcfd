/*
 * Drives the product, customer/supplier and picker pages of the shared web fixture over HTTP, then
 * checks fragments of the returned markup, scalar queries and parsed Excel exports. Each test
 * seeds its own rows through the fixture's Insert and Exec. Their names carry the run-wide suffix
 * U, so searches only match this run's rows in a database that other runs also fill. Tests that
 * change shared settings (config, UserPower, TableSet, users) put them back in a finally block,
 * because the other tests of the "web" collection read the same rows.
 */
using System;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>Products, customers/suppliers, the picker dialogs, the lookups and the Excel exports of the ticked rows.</summary>
    [Collection("web")]
    public class ProductBaseTests
    {
        /// <summary>
        /// Shared fixture of the "web" collection. Its own Get is logged in, since the same pages
        /// answer an Anonymous() session with the login message.
        /// </summary>
        readonly WebFixture web;
        public ProductBaseTests(WebFixture web) { this.web = web; }

        /// <summary>
        /// Run-wide suffix: the current tick count in hex, so rows left by earlier runs don't match
        /// this run's searches. It is static, so all tests share one value and keep their names
        /// apart with distinct prefixes such as 甲 and 乙.
        /// </summary>
        static readonly string U = DateTime.Now.Ticks.ToString("x");
        /// <summary>
        /// Start of a list refresh query with empty date filters. Refresh and the login test append
        /// the search and the paging to it.
        /// </summary>
        const string R = "type=refresh&startDate=&endDate=&dateType=";


        // units 瓶 (default, 编码 A+code) and 箱 (12, 编码 B+code)
        int Product(string name, int cls, string code)
        {
            // The product gets 拼音码 "py"+code under class cls, then its two units. The default
            // unit's 条形码 is T+code and the box's is X+code; the copy and lookup tests search for
            // these values.
            int id = web.Insert("product", "商品名称,拼音码,商品类别", "N'" + name + "','py" + code + "'," + cls);
            web.Insert("unit", "UID,默认单位,单位名称,换算比率,条形码,编码", id + ",1,N'瓶',1,'T" + code + "','A" + code + "'");
            web.Insert("unit", "UID,默认单位,单位名称,换算比率,条形码,编码", id + ",0,N'箱',12,'X" + code + "','B" + code + "'");
            return id;
        }

        /// <summary>
        /// Every supplier made here gets 编码 'S'+U, so all suppliers of one run share that code, and
        /// 拼音码 'PY'.
        /// </summary>
        int Supplier(string name, int cls) { return web.Insert("supplier", "全称,拼音码,编码,类别", "N'" + name + "','PY','S" + U + "'," + cls); }

        /// <summary>
        /// Refreshes a list filtered on the field whereName with the value where, both URL-escaped.
        /// where is an object because callers pass either a class id or a search string; by default
        /// the first page of 15 rows is asked for.
        /// </summary>
        string Refresh(string page, string whereName, object where, string paging = "pagesize=15&page=1")
        {
            return web.Get(page + "?" + R + "&" + paging + "&whereName=" + Uri.EscapeDataString(whereName) + "&where=" + Uri.EscapeDataString(where.ToString()));
        }

        // the header of an export: id and the visible TableSet fields
        string[] Fields(string id, string table)
        {
            // Reads the visible field names of the table in their 排序 order, which the export
            // header must follow. The id column is put in front under the exact spelling the page
            // uses ("id" or "ID").
            var rows = web.Table("select 字段名 from TableSet where 是否显示=1 and 表名='" + table + "' order by 排序").Rows;
            return new[] { id }.Concat(rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString())).ToArray();
        }


        [Fact]
        public void Products_list_by_class_tree_search_and_pages_copy_and_delete()
        {
            // Two-level class tree: sub sits under top, so listing by top must also show the
            // products of sub.
            int top = web.Insert("productclass", "全称,上级", "N'类" + U + "',0");
            int sub = web.Insert("productclass", "全称,上级", "N'子" + U + "'," + top);
            // p1 goes under sub and p2 under top, and each gets two units, so four unit rows in
            // all.
            int p1 = Product("甲" + U, sub, "1" + U), p2 = Product("乙" + U, top, "2" + U);
            Assert.Contains("treeSelect(" + sub + ")", web.Get("product/productBase.aspx"));
            string all = Refresh("product/productBase.aspx", "id", top);
            Assert.Contains("子" + U, all);
            // Two products with two units each give a RecordCount of 4, so the list counts unit
            // rows, not products.
            Assert.EndsWith("<RecordCount>4", all);
            // Searching 编码 B1+U hits only p1's box unit, shown with its ratio as 箱(12), for a
            // single record.
            string byCode = Refresh("product/productBase.aspx", "编码", "B1" + U);
            Assert.Contains("箱(12)", byCode);
            Assert.EndsWith("<RecordCount>1", byCode);
            // With one row per page, page 2 holds p2's row and none of p1's.
            string page2 = Refresh("product/productBase.aspx", "id", top, "pagesize=1&page=2");
            Assert.Contains("乙" + U, page2);
            Assert.DoesNotContain("甲" + U, page2);
            Assert.Contains("<option value=\"单位\">单位</option>", web.Get("product/productBase.aspx?type=getSelect"));

            Assert.Contains("复制成功!受影响数据1条。", web.Get("product/productBase.aspx?type=copy&copyID=" + p1 + "," + p1));
            // The copy is the newest product, so max(id) finds it, and it must own both units.
            int copy = Convert.ToInt32(web.Scalar("select max(id) from product"));
            Assert.Equal(2, web.Scalar("select count(*) from unit where UID=" + copy));

            // Stock of 3 in depot 1 blocks deleting p2: the page answers with the stock message
            // and the row stays.
            web.Exec("insert into stock (商品ID,仓库,数量) values (" + p2 + ",1,3)");
            Assert.Contains("还有商品的库存大于0", web.Get("product/productBase.aspx?type=delete&deleteID=" + p2));
            Assert.Equal(1, web.Scalar("select count(*) from product where id=" + p2));
            // Deleting the copy, listed twice, reports one row and removes its units with it.
            Assert.Contains("删除成功!受影响数据1条。", web.Get("product/productBase.aspx?type=delete&deleteID=" + copy + "," + copy));
            Assert.Equal(0, web.Scalar("select count(*) from unit where UID=" + copy));
        }

        [Fact]
        public void Copy_takes_barcode_and_code_only_where_the_config_allows_duplicates()
        {
            // While 允许条形码重复 is 0, the copy takes neither the barcode T3+U nor the code A3+U, so no
            // other unit holds them.
            int p = Product("丙" + U, 0, "3" + U);
            web.Get("product/productBase.aspx?type=copy&copyID=" + p);
            Assert.Equal(0, web.Scalar("select count(*) from unit where UID<>" + p + " and (条形码='T3" + U + "' or 编码='A3" + U + "')"));
            // With the flag on, a second copy repeats the barcode, giving two units with T3+U,
            // while 编码 A3+U still appears once.
            web.Exec("update config set 允许条形码重复=1");
            // finally resets the flag even if the request throws, so the other tests see the
            // default config.
            try { web.Get("product/productBase.aspx?type=copy&copyID=" + p); }
            finally { web.Exec("update config set 允许条形码重复=0"); }
            Assert.Equal(2, web.Scalar("select count(*) from unit where 条形码='T3" + U + "'"));
            Assert.Equal(1, web.Scalar("select count(*) from unit where 编码='A3" + U + "'"));
        }

        [Fact]
        public void Copies_made_at_the_same_time_each_take_their_own_units()
        {
            int p = Product("并" + U, 0, "8" + U), q = Product("行" + U, 0, "9" + U);
            // Every product above this id is counted as one of this test's copies.
            int last = Convert.ToInt32(web.Scalar("select max(id) from product"));
            // Six separate sessions each log in as admin, so the copies run as different users in
            // parallel.
            var users = Enumerable.Range(0, 6).Select(i => web.Anonymous()).ToArray();
            foreach (var user in users) user.Get("default.aspx?type=login&user=admin&pwd=admin&dog=&vry=");
            // The pair p,q repeated 10 times gives 20 ids per request.
            string ids = string.Join(",", Enumerable.Repeat(p + "," + q, 10));
            System.Threading.Tasks.Parallel.ForEach(users, user => user.Get("product/productBase.aspx?type=copy&copyID=" + ids));
            // 6 users × 20 ids = 120 new products.
            Assert.Equal(120, web.Scalar("select count(*) from product where id>" + last));
            // No new product may own anything other than exactly two units.
            Assert.Equal(0, web.Scalar("select count(*) from product a where id>" + last + " and (select count(*) from unit where UID=a.id)<>2"));
        }

        [Fact]
        public void Edit_a_customer_or_supplier_loads_and_saves_the_28_fields()
        {
            // The class is placed under root -2, the supplier root also used by the picker tests;
            // -1 is the customer root.
            int cls = web.Insert("supplierclass", "全称,上级", "N'供" + U + "',-2");
            int s = Supplier("丁" + U, cls);
            string form = web.Get("Base/editSupplier.aspx?id=" + s);
            Assert.Contains("value=\"丁" + U + "\"", form);
            Assert.Contains("selected=\"selected\" value=\"" + cls + "\"", form);
            // The 28 editStr values in the page's field order, joined by θ. Index 11 is 地址, 14 is
            // 预设售价, 16 is 期初应收款 (1.5) and 23 is 默认付款期限 (8), as the asserts below check.
            string[] v = { "戊" + U, "WU", "S9", cls.ToString(), "6222", "王", "139", "010", "011", "a@b.c", "100000", "上海", "T1", "备注",
                "零售价", "预设折扣2", "1.5", "2", "3", "4", "5", "6", "7", "8", "k1", "k2", "k3", "k4" };
            string edit = "Base/editSupplier.aspx?id=" + s + "&type=edit", form2 = "editStr=" + Uri.EscapeDataString(string.Join("θ", v));
            // The same edit sent as a GET leaves the name unchanged, so only the POST saves.
            web.Get(edit + "&" + form2);
            Assert.Equal("丁" + U, web.Scalar("select 全称 from supplier where id=" + s));
            Assert.Contains("修改成功!", web.Post(edit, form2));
            var row = web.Table("select * from supplier where id=" + s).Rows[0];
            Assert.Equal("戊" + U, row["全称"]);
            Assert.Equal("上海", row["地址"]);
            Assert.Equal("零售价", row["预设售价"]);
            Assert.Equal(1.5m, Convert.ToDecimal(row["期初应收款"]));
            Assert.Equal(8, Convert.ToInt32(row["默认付款期限"]));
            // A non-number at index 16 makes the whole save fail, and the stored 期初应收款 stays 1.5.
            v[16] = "x";
            Assert.Contains("修改失败!", web.Post(edit, "editStr=" + Uri.EscapeDataString(string.Join("θ", v))));
            Assert.Equal(1.5m, Convert.ToDecimal(web.Scalar("select 期初应收款 from supplier where id=" + s)));
            // the menu's 往来单位 list: the picker's rows of the supplier root, with 修改 and 导出Excel
            Assert.Contains("Base/supplier.aspx", web.Get("main.aspx"));
            // The list page must link to the picker, the edit form and the export page.
            string list = web.Get("Base/supplier.aspx");
            Assert.True(new[] { "plugins/supplierList.aspx", "editSupplier.aspx?id=", "plugins/supplier2Excel.aspx" }.All(list.Contains));
            // The picker refresh under root -2 shows the id cell followed directly by the new
            // name.
            Assert.Contains("<td>" + s + "</td><td>戊" + U, web.Get("plugins/supplierList.aspx?type=refresh&whereName=id&where=-2&pagesize=15&page=1"));
            Assert.Contains("<form", web.Get("Base/LptExcel.aspx"));
        }

        [Fact]
        public void Picker_dialogs_list_by_tree_and_search()
        {
            int pc = web.Insert("productclass", "全称,上级", "N'选" + U + "',0");
            Product("己" + U, pc, "4" + U);
            int dc = web.Insert("depotclass", "全称,上级", "N'仓类" + U + "',0");
            int depot = web.Insert("depot", "全称,拼音码,编码,类别", "N'仓" + U + "','C','C1'," + dc);
            // User 1 becomes the depot's 管理员, which the depot list later shows as admin.
            web.Exec("insert into depotManager (管理员,仓库) values (1," + depot + ")");
            int customers = web.Insert("supplierclass", "全称,上级", "N'客" + U + "',-1");
            Supplier("客户" + U, customers);
            int suppliers = web.Insert("supplierclass", "全称,上级", "N'厂" + U + "',-2");
            Supplier("厂家" + U, suppliers);

            Assert.Contains("treeSelect(" + pc + ")", web.Get("plugins/productBaseList.aspx?frames=content"));
            string list = Refresh("plugins/productBaseList.aspx", "编码", "A4" + U);
            Assert.Contains("己" + U, list);
            Assert.Contains("己" + U, Refresh("plugins/productBaseList.aspx", "id", pc));
            Assert.Contains("己" + U, Refresh("plugins/productBaseList1.aspx", "id", pc));
            Assert.Contains("客户" + U, Refresh("plugins/supplierList.aspx", "", ""));
            Assert.Contains("客户" + U, Refresh("plugins/supplierList.aspx", "id", customers));
            // supplierList1 under root -2 lists the supplier made under the 厂 class.
            Assert.Contains("厂家" + U, Refresh("plugins/supplierList1.aspx", "id", -2));
            Assert.Contains("treeSelect(" + suppliers + ")", web.Get("plugins/supplierList1.aspx"));
            Assert.Contains("admin", Refresh("plugins/usersList.aspx", "id", 1));
            string depots = Refresh("plugins/depotList.aspx", "id", dc);
            Assert.Contains("<td>仓类" + U + "</td>", depots);
            Assert.Contains("<td>admin</td>", depots);
            // The depot parameter names the target input, and the page writes it back as the
            // '#tb_in' selector.
            Assert.Contains("'#tb_in'", web.Get("plugins/depotList.aspx?depot=tb_in"));
        }

        [Fact]
        public void Lists_show_stored_markup_as_text()
        {
            // M holds markup characters and E their HTML-encoded form. Every page below must show
            // E and never the raw M.
            const string M = "A<b>&", E = "A&lt;b&gt;&amp;";
            int sc = web.Insert("supplierclass", "全称,上级", "N'" + M + U + "',-2");
            Supplier(M + U, sc);
            int dc = web.Insert("depotclass", "全称,上级", "N'" + M + "类" + U + "',0");
            web.Insert("depot", "全称,拼音码,编码,类别", "N'" + M + "仓" + U + "','C','C1'," + dc);
            int pc = web.Insert("productclass", "全称,上级", "N'" + M + "品类" + U + "',0");
            Product(M + "品" + U, pc, "7" + U);
            // The user row is deleted again in finally, so the users list of other tests does not
            // keep it.
            int user = web.Insert("users", "账号,权限组,所属部门", "N'" + M + "员" + U + "',1,1");
            try
            {
                string[] pages =
                {
                    Refresh("plugins/supplierList1.aspx", "id", -2), web.Get("plugins/supplierList1.aspx"),
                    Refresh("plugins/supplierList.aspx", "id", -2), Refresh("plugins/depotList.aspx", "id", dc), web.Get("plugins/depotList.aspx"),
                    Refresh("plugins/usersList.aspx", "id", 1), Refresh("product/productBase.aspx", "id", pc), web.Get("product/productBase.aspx"),
                };
                foreach (string page in pages)
                {
                    Assert.Contains(E, page);
                    Assert.DoesNotContain(M, page);
                }
            }
            finally { web.Exec("delete from users where id=" + user); }
        }

        [Fact]
        public void Lookups_answer_the_scripts()
        {
            int p = Product("庚" + U, 0, "5" + U);
            // Id of the default unit, which autocomplete puts at the end of the line.
            int unit = Convert.ToInt32(web.Scalar("select id from unit where 编码='A5" + U + "'"));
            // Autocomplete gives one line per match with fields joined by θ: name, 拼音码, unit 编码,
            // 条形码, unit name and unit id.
            Assert.Contains("庚" + U + "θpy5" + U + "θA5" + U + "θT5" + U + "θ瓶θ" + unit + "\n", web.Get("plugins/autocomplete.aspx?tableName=product&q=A5" + U));
            Assert.StartsWith("adminθadminθ0001θ1", web.Get("plugins/autocomplete.aspx?tableName=users&q=admi"));
            int s = Supplier("辛" + U, 0);
            // checkBase answers with the id of the supplier of that exact name, and with an empty
            // body when none matches.
            Assert.Equal(s.ToString(), web.Get("plugins/checkBase.aspx?table=supplier&data=" + Uri.EscapeDataString("辛" + U)));
            Assert.Equal("", web.Get("plugins/checkBase.aspx?table=supplier&data=none" + U));
            // check asks checkProduct whether name+U is free. editId is the product being edited,
            // so its own name doesn't count as a clash.
            Func<string, object, string> check = (name, edit) => web.Get("plugins/checkProduct.aspx?validateId=tb&validateError=err&validateValue=" + Uri.EscapeDataString(name + U) + "&editId=" + edit);
            // A name that is taken, with no editId, comes back as 'false' in the validation JSON.
            Assert.Equal("{\"jsonValidateReturn\":['tb','err','false']}", check("庚", ""));
            Assert.Contains("'true'", check("庚", p));
            // An unused name is free even when editId is the text "undefined".
            Assert.Contains("'true'", check("无", "undefined"));
            // checkUser follows the same rule: admin is taken unless the check is for user 1's own
            // edit.
            Assert.Contains("'false'", web.Get("plugins/checkUser.aspx?validateId=tb&validateError=e&validateValue=admin&editId="));
            Assert.Contains("'true'", web.Get("plugins/checkUser.aspx?validateId=tb&validateError=e&validateValue=admin&editId=1"));
            // Each character becomes the upper-case initial of its 拼音.
            Assert.Equal("HDYLC", web.Get("plugins/getChinese.aspx?letter=" + Uri.EscapeDataString("华东饮料厂")));
            // The page-size options have 15 selected.
            Assert.Contains("<option value=\"15\" selected>15</option>", web.Get("plugins/getPagesSize.aspx"));
            Assert.StartsWith("<option value=\"模糊\">模糊</option><option value=\"全称\">全称</option>", web.Get("plugins/getSelect.aspx?tableName=supplier"));
            Assert.Contains("<html", web.Get("plugins/getProduct.aspx"));
        }

        [Fact]
        public void Excel_exports_of_the_ticked_rows_and_the_right_they_need()
        {
            int cls = web.Insert("supplierclass", "全称,上级", "N'导" + U + "',-1");
            int s1 = Supplier("壬" + U, cls), s2 = Supplier("癸" + U, cls);
            // Xls turns the export into rows of cell text, with row 0 as the header.
            string[][] rows = WebFixture.Xls(web.GetBytes("plugins/supplier2Excel.aspx?id=" + s1 + "," + s2));
            Assert.Equal(Fields("id", "supplier"), rows[0]);
            // The header plus one row per ticked id: s1 and s2 give 3 rows.
            Assert.Equal(3, rows.Length);
            // The row shows the class name 导+U, not the class id.
            Assert.Contains(rows, r => r[0] == s1.ToString() && r.Contains("壬" + U) && r.Contains("导" + U));
            rows = WebFixture.Xls(web.GetBytes("plugins/users2Excel.aspx?id=1"));
            Assert.Equal(Fields("id", "users"), rows[0]);
            Assert.Contains("admin", rows[1]);
            // table2excel spells its id column "ID", unlike the other exports.
            rows = WebFixture.Xls(web.GetBytes("plugins/table2excel.aspx?tableName=supplier&id=" + s2));
            Assert.Equal(Fields("ID", "supplier"), rows[0]);
            Assert.Equal(2, rows.Length);
            Assert.Equal(new[] { s2.ToString(), "癸" + U }, rows[1].Take(2));
            // a purchase slip is no sales return, a sale no purchase return
            int bank = web.Insert("bank", "全称,金额", "N'行" + U + "',0"), depot = web.Insert("depot", "全称", "N'库" + U + "'");
            int buy = web.Insert("receipts", "单号,类型,往来单位,支付银行,入货仓库,制单人,业务员", "'R" + U + "',1," + s1 + "," + bank + "," + depot + ",1,1");
            int sale = web.Insert("expense", "单号,类型,往来单位,支付银行,出货仓库,制单人,业务员", "'E" + U + "',1," + s1 + "," + bank + "," + depot + ",1,1");
            // 2 rows means the header plus the slip, and Single means the header alone.
            Assert.Equal(2, WebFixture.Xls(web.GetBytes("plugins/buy2Excel.aspx?name=receipts&id=" + buy)).Length);
            Assert.Single(WebFixture.Xls(web.GetBytes("plugins/buy2Excel.aspx?name=sellback&id=" + buy)));
            Assert.Equal(2, WebFixture.Xls(web.GetBytes("plugins/sell2Excel.aspx?name=expense&id=" + sale)).Length);
            Assert.Single(WebFixture.Xls(web.GetBytes("plugins/sell2Excel.aspx?name=backfactory&id=" + sale)));

            // Renaming the group's export right to 'off' takes it away; finally renames it back
            // even if the assert fails.
            web.Exec("update UserPower set PowerContent='off' where PowerContent='来往单位管理-导出Excel'");
            try { Assert.Contains("您没有这个权限!", web.Get("plugins/supplier2Excel.aspx?id=" + s1)); }
            finally { web.Exec("update UserPower set PowerContent='来往单位管理-导出Excel' where PowerContent='off'"); }
            Assert.Contains("还没登录", web.Anonymous().Get("plugins/users2Excel.aspx?id=1"));
        }

        [Fact]
        public void Pages_behind_login_send_an_anonymous_user_to_it()
        {
            var anonymous = web.Anonymous();
            // Each request carries parameters that would act for a logged-in user, but the
            // anonymous session gets only the login message.
            Assert.Contains("还没登录", anonymous.Get("product/productBase.aspx?" + R + "&whereName=&where=&pagesize=15&page=1"));
            Assert.Contains("还没登录", anonymous.Get("Base/editSupplier.aspx?id=1&type=edit&editStr=aθb"));
            Assert.Contains("还没登录", anonymous.Get("plugins/table2excel.aspx?tableName=users&id=1"));
            Assert.Contains("还没登录", anonymous.Get("plugins/supplierList.aspx?" + R + "&whereName=&where=&pagesize=15&page=1"));
            Assert.Contains("还没登录", anonymous.Get("plugins/supplierList1.aspx?" + R + "&whereName=&where=&pagesize=15&page=1"));
            Assert.Contains("还没登录", anonymous.Get("plugins/autocomplete.aspx?tableName=users&q=admi"));
        }
    }
}
