/*
 * Integration tests cover the system pages: settings, notice, numbering, own password, employees,
 * departments, depots, rights groups, product and supplier classes, and units. Q sends a GET with
 * a type and escaped name/value pairs, and Pb posts back a form button with field values. Stale
 * captures a form's hidden fields as admin and posts them from a client with no session. Add and
 * Added return max(id) of the table, which assumes no other insert into that table in between.
 * Tests that touch shared state (config, admin's password, group 1's rights) restore it in finally
 * blocks.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>The system pages: parameters, notice, numbering, password, employees, departments, depots, rights, classes, units.</summary>
    [Collection("web")]
    public class SystemPageTests
    {
        /// <summary>
        /// Shared through the "web" collection, so these tests never run in parallel with the stock
        /// tests.
        /// </summary>
        readonly WebFixture web;
        public SystemPageTests(WebFixture web) { this.web = web; }

        static readonly string U = DateTime.Now.Ticks.ToString("x");
        /// <summary>
        /// The delete message for two rows: a parent with its child, or two users where admin's id
        /// 1 is skipped.
        /// </summary>
        const string Two = "删除成功!受影响数据2条。";
        static void In(string part, string text) { Assert.Contains(part, text); }
        object Sql(string sql) { return web.Scalar(sql); }
        /// <summary>
        /// The newest id is taken as the row just inserted.
        /// </summary>
        int Id(string table) { return Convert.ToInt32(Sql("select max(id) from " + table)); }
        int Add(string table, string cols, string vals) { web.Exec("insert into " + table + " (" + cols + ") values (" + vals + ")"); return Id(table); }

        // system/page?type=..&name=value.., and a postback of system/page by button with name/value fields
        string Q(string page, string type, params object[] kv)
        {
            // The kv list alternates names and values; an odd trailing element is dropped by
            // kv.Length / 2. Only values are escaped.
            var q = Enumerable.Range(0, kv.Length / 2).Select(i => "&" + kv[2 * i] + "=" + Uri.EscapeDataString(kv[2 * i + 1].ToString()));
            return web.Get("system/" + page + "?type=" + type + string.Concat(q));
        }

        string Del(string page, object ids) { return Q(page, "delete", "deleteID", ids); }
        string List(string page) { return Q(page, "refresh"); }
        int Added(string page, string table, params object[] kv) { In("添加成功!", Pb(page, "add", kv)); return Id(table); }
        string Pb(string page, string button, params object[] kv)
        {
            // Field names must be strings and distinct, since ToDictionary throws on a repeated
            // key.
            return web.PostBack("system/" + page, button, Enumerable.Range(0, kv.Length / 2).ToDictionary(i => (string)kv[2 * i], i => kv[2 * i + 1].ToString()));
        }

        // system/page's form as admin opened it, clicked by a browser with no session
        string Stale(string page, string button, params object[] kv)
        {
            // The hidden fields are read with the admin session, then overwritten with the given
            // values and posted through an anonymous client.
            var form = web.HiddenFields("system/" + page);
            for (int i = 0; i < kv.Length; i += 2) form[(string)kv[i]] = kv[i + 1].ToString();
            return web.Anonymous().PostBack("system/" + page, button, form);
        }

        [Fact]
        public void Config_shows_and_saves_the_14_values_in_order()
        {
            DataRow row = web.Table("select * from config").Rows[0];
            // The 13 flags follow the company name in the saved string, making 14 values; only the
            // two in flip are inverted, so a save in the wrong order would misplace them.
            string[] cols = { "登录验证码", "滚动公告", "弹出公告", "价格跟踪", "折扣跟踪", "仓库权限", "直接审核", "直接打印", "允许条形码重复", "允许编码重复", "库存报警", "超期往来账报警", "信用额度报警" }, flip = { "允许条形码重复", "信用额度报警" };
            string page = web.Get("system/config.aspx");
            In("value=\"" + row["公司名称"] + "\"", page);
            // The price tracking checkbox shows checked exactly when 价格跟踪 is set.
            Assert.Equal((bool)row["价格跟踪"], System.Text.RegularExpressions.Regex.IsMatch(page, "id=\"cb_trace1\"[^>]*checked"));
            try
            {
                // XOR with flip inverts only the two chosen flags; every other flag is sent back
                // unchanged.
                In("修改成功!", Q("config.aspx", "edit", "str", "公司" + U + string.Concat(cols.Select(c => "θ" + ((bool)row[c] ^ flip.Contains(c) ? "true" : "false")))));
                DataRow now = web.Table("select * from config").Rows[0];
                Assert.All(cols, c => Assert.Equal((bool)row[c] ^ flip.Contains(c), (bool)now[c]));
                In("公司" + U, web.Get("main.aspx"));
            }
            finally { web.Exec("update config set 公司名称=N'" + row["公司名称"] + "'," + string.Join(",", flip.Select(c => c + "=" + ((bool)row[c] ? 1 : 0)))); }
        }

        [Fact]
        public void Notice_is_shown_by_main()
        {
            DataRow row = web.Table("select 滚动公告,滚动公告内容 from config").Rows[0];
            string text = "公告 50%+满减 " + U;
            try
            {
                web.Exec("update config set 滚动公告=1");
                // The text is escaped here and again in Q, so its % and + reach the page
                // unmangled.
                In("修改成功!", Q("post1.aspx", "edit", "editStr", Uri.EscapeDataString(text)));
                In(text, web.Get("main.aspx"));
            }
            finally { web.Exec("update config set 滚动公告=" + ((bool)row[0] ? 1 : 0) + ",滚动公告内容=N'" + row[1] + "'"); }
        }

        [Fact]
        public void Numbering_loads_previews_saves_and_zeroes()
        {
            string type = "单" + U, where = " from listSet where 单据类型=N'" + type + "'";
            // 流水号 is seeded at 7, so the later reset to 0 can be seen.
            Add("listSet", "单据类型,单据标识,分隔符1,日期格式,分隔符2,流水号格式,流水号", "N'" + type + "','T','-','yyyyMMdd','-',4,7");
            In("<option value=\"" + type + "\">", web.Get("system/listSet.aspx"));
            In("$('#tb_bs').val('T');$('#dr_separate1').val('-')", Q("listSet.aspx", "getDetail", "Str", type));
            // The parts are identifier θ separator θ date format θ separator θ digits, so "AB",
            // "_", "yyyy", "-" and 3 give AB_ plus the year, then -001.
            In("html('AB_" + DateTime.Now.Year + "-001')", Q("listSet.aspx", "example", "Str", "ABθ_θyyyyθ-θ3"));
            // With empty separators and date, only 001 follows the identifier; its quote comes
            // back as &#39; and its angle brackets as entities.
            Assert.Equal("$('.exampleLabel').html('A&#39;&lt;b&gt;001');", System.Text.RegularExpressions.Regex.Unescape(Q("listSet.aspx", "example", "Str", "A'&lt;b&gt;θθθθ3")));
            web.Exec("update listSet set 单据标识=N'T''<b>' where 单据类型=N'" + type + "'");
            In("$('#tb_bs').val('T\\u0027\\u003cb\\u003e');", Q("listSet.aspx", "getDetail", "Str", type));
            In("修改成功!", Q("listSet.aspx", "save", "Str", type + "θABθ_θyyMMddθθ6"));
            // The save stores each part in its column, including the empty second separator.
            Assert.Equal("AB|_|yyMMdd||6", string.Join("|", web.Table("select 单据标识,分隔符1,日期格式,分隔符2,流水号格式" + where).Rows[0].ItemArray));
            In("清零成功!", Q("listSet.aspx", "Zero", "Str", type));
            Assert.Equal(0, Sql("select 流水号" + where));
            web.Exec("delete" + where);
        }

        [Fact]
        public void Own_password_change()
        {
            string pw = "pw" + U, login = "default.aspx?type=login&user=admin&dog=&vry=&pwd=";
            In("原密码输入错误！", Pb("editPwd.aspx", "Button1", "tb_old", "x", "tb_new", pw, "tb_verify", pw));
            In("两次密码不一样！", Pb("editPwd.aspx", "Button1", "tb_old", "admin", "tb_new", pw, "tb_verify", "x"));
            try
            {
                In("修改密码成功！", Pb("editPwd.aspx", "Button1", "tb_old", "admin", "tb_new", pw, "tb_verify", pw));
                // After the change the old password is refused, and the new one logs in (the reply
                // points to main.aspx).
                In("账号或密码错误", web.Anonymous().Get(login + "admin"));
                In("main.aspx", web.Anonymous().Get(login + pw));
            }
            finally
            {
                // The direct update sets 密码 back even if the page change back failed.
                Pb("editPwd.aspx", "Button1", "tb_old", pw, "tb_new", "admin", "tb_verify", "admin");
                web.Exec("update users set 密码='admin' where 账号='admin'");
            }
        }

        [Fact]
        public void Employees_tree_search_pages_edit_and_delete_but_not_admin()
        {
            int dep = Add("department", "全称,上级", "N'部" + U + "',0"), sub = Add("department", "全称,上级", "N'组" + U + "'," + dep);
            string cols = "账号,密码,权限组,所属部门,允许登录,基本工资,加密狗";
            // 甲 sits in the child department and 乙 in the parent.
            int u1 = Add("users", cols, "N'甲" + U + "','1',1," + sub + ",1,0,''"), u2 = Add("users", cols, "N'乙" + U + "','1',1," + dep + ",1,0,''");
            In("treeSelect(" + sub + ")", web.Get("system/users.aspx"));
            In("exportChecked('../plugins/users2Excel.aspx')", web.Get("system/users.aspx"));
            // Filtering by the parent department also finds 甲 in the child: two records, with 甲 on
            // page 2.
            string page2 = Q("users.aspx", "refresh", "where", dep, "whereName", "id", "pagesize", 1, "page", 2, "startDate", "", "endDate", "", "dateType", "");
            In("甲" + U, page2);
            Assert.EndsWith("<RecordCount>2", page2);
            Assert.EndsWith("<RecordCount>1", Q("users.aspx", "refresh", "where", "乙" + U, "whereName", "账号", "pagesize", 15, "page", 1));
            In("<option value=\"账号\">账号</option>", Q("users.aspx", "getSelect"));
            // Returns only the tail from <RecordCount>, so two searches can be compared by count
            // alone.
            Func<string, string, string> found = (name, text) => { string r = Q("users.aspx", "refresh", "where", text, "whereName", name, "pagesize", 15, "page", 1); return r.Substring(r.IndexOf("<RecordCount>")); };
            // As asserted, a search on 密码 yields the same count as no filter at all.
            Assert.Equal(found("", ""), found("密码", "1"));

            In("修改成功!", Pb("editUsers.aspx?id=" + u1, "Button1", "tb_name", "丙" + U, "tb_money", "12.5", "tb_birthday", "1990-05-06", "dr_canLogin", "0"));
            DataRow row = web.Table("select * from users where id=" + u1).Rows[0];
            Assert.Equal("丙" + U + "|12.5|0", row["账号"] + "|" + Convert.ToDecimal(row["基本工资"]).ToString("0.#") + "|" + row["允许登录"]);
            // Renaming to an existing account is refused.
            In("已经存在这个账号!", Pb("editUsers.aspx?id=" + u1, "Button1", "tb_name", "admin"));
            // Three ids are sent but only two are deleted: admin, id 1, stays.
            In(Two, Del("users.aspx", u1 + "," + u2 + ",1"));
        }

        [Fact]
        public void Departments_add_edit_and_delete_with_children()
        {
            In("部门名称不能为空!", Pb("addDepartment.aspx", "add", "tb_bm", ""));
            int dep = Added("addDepartment.aspx", "department", "tb_bm", "销售部" + U);
            // The 拼音码 is built from the name, with the U suffix carried through unchanged.
            Assert.Equal("XSB" + U, Sql("select 拼音码 from department where id=" + dep));
            int sub = Added("addDepartment.aspx", "department", "tb_bm", "一组" + U, "DropDownList1", dep);
            // The child is drawn indented under its parent with the tree image.
            In("tv0.gif\" style=\"float:left;padding-left:16px;padding-right:2px\">一组" + U, List("department.aspx"));
            In("修改成功!", Pb("editDepartment.aspx?id=" + sub, "edit", "tb_bm", "二组" + U, "tb_fzr", "王"));
            Assert.Equal("王", Sql("select 负责人 from department where 上级=" + dep));
            web.Exec("update department set 备注=N'A<b>&' where id=" + sub);
            In("<td>A&lt;b&gt;&amp;</td>", List("department.aspx"));
            // Deleting the parent also deletes its child.
            In(Two, Del("department.aspx", dep));
        }

        [Fact]
        public void Depots_and_classes_with_managers_and_stock_rule()
        {
            int cls = Added("adddepotclass.aspx", "depotclass", "tb_depotclass", "库类" + U);
            int sub = Added("adddepotclass.aspx", "depotclass", "tb_depotclass", "子库类" + U, "DropDownList1", cls);
            In("修改成功!", Pb("editDepotClass.aspx?id=" + sub, "add", "tb_code", "K9" + U));
            In("K9" + U, List("depotClass.aspx"));

            In("添加成功!", Q("addDepot.aspx", "add", "addStr", "仓" + U + "θCθD1θ备注θ1θ" + cls));
            int depot = Id("depot");
            // The new depot's row shows its class and admin in the manager column.
            In("<td>库类" + U + "</td><td>admin</td>", List("depot.aspx"));
            web.Exec("update depot set 备注=N'A<b>&' where id=" + depot);
            In("<td>A&lt;b&gt;&amp;</td>", List("depot.aspx"));
            int keeper = Add("users", "账号,权限组,加密狗", "N'管<b>&" + U + "',1,''");
            // User names in the manager list of editDepot are encoded.
            In(">管&lt;b&gt;&amp;" + U + "</td>", web.Get("system/editDepot.aspx?id=" + depot));
            web.Exec("delete from users where id=" + keeper);
            // Empty middle fields clear the managers, and the last field moves the depot to the
            // child class.
            In("修改成功!", Q("editDepot.aspx", "edit", "id", depot, "editStr", "仓改" + U + "θθθθθ" + sub));
            Assert.Equal(0, Sql("select count(*) from depotManager where 仓库=" + depot));
            Assert.Equal(sub, Sql("select 类别 from depot where id=" + depot));

            int stock = Add("stock", "商品ID,仓库,数量", "1," + depot + ",2");
            // A stock row with a quantity of 2 blocks the delete until it is removed.
            In("仓库里面还有库存不为0", Del("depot.aspx", depot));
            web.Exec("delete from stock where id=" + stock);
            In("删除成功!", Del("depot.aspx", depot));
            In(Two, Del("depotClass.aspx", cls));
        }

        [Fact]
        public void Permission_groups_and_a_right_taken_from_admin()
        {
            // Looks up a right's PowerID in group 1 by its text.
            Func<string, string> right = c => Sql("select PowerID from UserPower where GroupID=1 and PowerContent=N'" + c + "'").ToString();
            string query = right("部门管理-查询"), numbering = right("单据设置-修改");
            In("value=\"部门管理-查询\"", web.Get("system/powerList.aspx"));
            // The str format is name Φ description τ, then the right ids each followed by Φ.
            In("添加成功!", Q("addPowerGroup.aspx", "add", "str", "组" + U + "Φ说明τ" + query + "Φ"));
            int g = Id("UserPowerGroup");
            In("修改成功!", Q("editPowerGroup.aspx", "edit", "id", g, "str", "改组" + U + "Φ说明τ" + numbering + "Φ"));
            // Editing replaces the group's rights, so only the numbering right is left.
            Assert.Equal("单据设置-修改", Sql("select PowerContent from UserPower where GroupID=" + g));
            In("改组" + U, List("powerGroup.aspx"));
            int user = Add("users", "账号,权限组,加密狗", "N'权" + U + "'," + g + ",''");
            In("有用户在使用这个权限组", Del("powerGroup.aspx", g));
            web.Exec("delete from users where id=" + user);
            In("删除成功!受影响的数据1条", Del("powerGroup.aspx", g));

            var all = web.Table("select PowerID from UserPower where GroupID=1").Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToList();
            Func<string, string> edit = ids => Q("editPowerGroup.aspx", "edit", "id", 1, "str", "系统管理员Φ拥有全部权限τ" + ids);
            try
            {
                // Group 1 without the numbering right locks admin out of listSet; the finally
                // block puts every right back.
                edit(string.Join("Φ", all.Where(p => p != numbering)));
                In("您没有这个权限!", web.Get("system/listSet.aspx"));
            }
            finally { edit(string.Join("Φ", all)); }
            Assert.DoesNotContain("您没有这个权限!", web.Get("system/listSet.aspx"));
        }

        [Fact]
        public void Product_and_supplier_classes()
        {
            int top = Added("addproductclass.aspx", "productclass", "tb_productclass", "品" + U);
            int sub = Added("addproductclass.aspx", "productclass", "tb_productclass", "子品" + U, "DropDownList1", top);
            In("tv0.gif", List("productClass.aspx"));
            web.Exec("update productclass set 编码=N'A<b>&' where id=" + sub);
            In("<td>A&lt;b&gt;&amp;</td>", List("productClass.aspx"));
            // A class with a child cannot be deleted; moving the child to the top (0) and removing
            // its product clears the way for both.
            In("这个类别下面还有子类", Del("productClass.aspx", top));
            In("修改成功!", Pb("editProductClass.aspx?id=" + sub, "add", "DropDownList1", "0"));
            int product = Add("product", "商品名称,商品类别", "N'货" + U + "'," + sub);
            In("这个类别下面还有商品数据", Del("productClass.aspx", sub));
            web.Exec("delete from product where id=" + product);
            In(Two, Del("productClass.aspx", top + "," + sub));

            int client = Added("addsupplierclass.aspx", "supplierclass", "tb_supplierclass", "客类" + U);
            // Parent -2 files the class under the 供货商 heading, after the default customer class.
            int seller = Added("addsupplierclass.aspx", "supplierclass", "tb_supplierclass", "供类" + U, "DropDownList1", "-2");
            string list = List("supplierclass.aspx");
            Assert.True(list.IndexOf("客类" + U) < list.IndexOf("供货商") && list.IndexOf("供货商") < list.IndexOf("供类" + U));
            int supplier = Add("supplier", "全称,类别", "N'商" + U + "'," + Add("supplierclass", "全称,上级", "N'子客类" + U + "'," + client));
            In("类别下面还有数据", Del("supplierclass.aspx", client));
            web.Exec("delete from supplier where id=" + supplier);
            // Three rows go: the customer class, its child and the supplier class.
            In("删除成功!受影响数据3条。", Del("supplierclass.aspx", client + "," + seller));
        }

        [Fact]
        public void Units_add_and_delete()
        {
            In("单位名不能为空!!", Q("addunit.aspx", "add", "unit", "", "py", "", "code", ""));
            In("添加成功!", Q("addunit.aspx", "add", "unit", "件" + U, "py", "", "code", "J1"));
            int unit = Id("unitbase");
            // The listing shows the name, a 拼音码 built from it with U kept, and the code.
            In("<td>件" + U + "</td><td>J" + U + "</td><td>J1</td>", List("addunit.aspx"));
            In("删除成功!", Del("addunit.aspx", unit));
        }

        [Fact]
        public void A_click_after_the_session_has_gone_changes_nothing()
        {
            // None of these posts carries a session, so none of them may add, rename or change
            // anything.
            Stale("adddepotclass.aspx", "add", "tb_depotclass", "拒" + U);
            Stale("addproductclass.aspx", "add", "tb_productclass", "拒" + U);
            Assert.Equal(0, Sql("select count(*) from depotclass where 全称=N'拒" + U + "'"));
            Assert.Equal(0, Sql("select count(*) from productclass where 全称=N'拒" + U + "'"));
            int cls = Add("depotclass", "全称,上级", "N'留" + U + "',0"), user = Add("users", "账号,密码,权限组,允许登录,基本工资,加密狗", "N'留" + U + "','x',1,1,0,''");
            Stale("editDepotClass.aspx?id=" + cls, "add", "tb_depotclass", "拒" + U);
            Stale("editUsers.aspx?id=" + user, "Button1", "tb_name", "拒" + U, "tb_money", "0");
            // Neither button's post on editUsers may change the account or the password.
            Stale("editUsers.aspx?id=" + user, "Button3");
            Assert.Equal("留" + U, Sql("select 全称 from depotclass where id=" + cls));
            Assert.Equal("留" + U + "|x", string.Join("|", web.Table("select 账号,密码 from users where id=" + user).Rows[0].ItemArray));
            web.Exec("delete from depotclass where id=" + cls);
            web.Exec("delete from users where id=" + user);
        }

        [Fact]
        public void A_visitor_is_sent_to_the_login()
        {
            // Even a delete or an add URL sent without login only gets the login prompt.
            foreach (string page in new[] { "config.aspx", "users.aspx?type=refresh", "department.aspx?type=delete&deleteID=1", "addunit.aspx?type=add&unit=x" })
                In("还没登录或登录超时!请重新登录!", web.Anonymous().Get("system/" + page));
        }
    }
}
