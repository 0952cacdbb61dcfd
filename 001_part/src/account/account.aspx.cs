/*
 * Serves the finance entry list: a first GET renders the category tree, and the list page then
 * calls back with a "type" query value to get a paged HTML table, the search-field options, or a
 * script that reports the result of an action. Every entry moves through the 状态 column: 0 is 未审核,
 * shenhe turns it into 1, zuofei turns 0 into 2, and hongchong turns 1 into 3. shenhe and
 * hongchong also move the linked bank balance and, for debt entries, the linked document and
 * partner totals. Each action checks the session login and its own permission before it touches
 * data.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace 进销存高级版.account
{
    public partial class account1 : System.Web.UI.Page
    {
        /// <summary>
        /// The order matters: no-cache, login check, query permission, then dispatch on "type".
        /// Every callback branch writes its text and calls Response.End, so page markup never
        /// follows the fragment. With no recognised "type", the request falls through to the normal
        /// page render.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Callbacks reuse the same URL for different data, so caching is turned off to stop a
            // stale list or action result being served.
            Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
            // Later code casts Session["login"] to LoginUser without a check, so every path that
            // reaches it depends on this guard.
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            // The query right gates every branch, including the actions, which each check a
            // further right of their own.
            bool checkPower = power.get(((LoginUser)Session["login"]).UserID, "财务管理-查询");
            if (!checkPower)
            {
                ClientScript.RegisterClientScriptBlock(GetType(), "", msgbox.nopower("您没有这个权限!", "../desk.aspx"), true);
                return;
            }
            string type = Request.QueryString["type"];
            if (type == "refresh")
            {
                string where = Request.QueryString["where"];
                string whereName = Request.QueryString["whereName"];
                string pagesize = Request.QueryString["pagesize"];
                string page = Request.QueryString["page"];
                string startDate = Request.QueryString["startDate"];
                string endDate = Request.QueryString["endDate"];
                // Missing paging values default to 15 rows on page 1, and page "0" is treated as
                // page 1.
                if (string.IsNullOrEmpty(pagesize)) { pagesize = "15"; }
                if (string.IsNullOrEmpty(page)) { page = "1"; }
                if (page == "0") { page = "1"; }

                // The condition is built without a leading "where" because createTD passes it to
                // the pagination helper and joins it into its own totals queries with "and".
                string strWhere = "";
                //时间
                if (startDate != "" && endDate != "")
                {
                    // The end date moves one day forward so that every time on the chosen last day
                    // passes the "<=" test: an end date of day D becomes midnight of D+1. The
                    // fragment ends in " and " so the condition added below joins onto it.
                    // Convert.ToDateTime throws on text it cannot parse.
                    DateTime time = Convert.ToDateTime(endDate);
                    DateTime time2 = time.AddDays(1);
                    endDate = time2.ToString("yyyy-MM-dd");
                    strWhere = " 操作时间>='" + safeStr(startDate) + "' and 操作时间<='" + endDate + "' and ";
                }
                // An "id" filter selects a category together with all its descendants, which
                // matches picking a node in the category tree.
                if (whereName == "id")
                {
                    if (where != "")
                    {
                        where = toInt(where).ToString();
                        // Suppose where is "3" and getIdStr returns "7,12,". The list becomes
                        // "3,7,12," and the last comma is cut, giving "3,7,12". A leaf category
                        // gives "3," and then "3".
                        string whereStr = where + "," + getIdStr(where);
                        whereStr = whereStr.Remove(whereStr.Length - 1, 1);
                        strWhere += " 账务类别 in (" + whereStr + ")";
                    }
                }
                else if (whereName == "银行账户")
                {
                    // Bank names are matched by substring to a list of bank ids. When nothing
                    // matches, " 1=1" is used, so the bank filter is dropped and no empty list is
                    // shown.
                    string wt = getBankID(where);
                    if (wt != "")
                    {
                        strWhere += " 银行账户 in (" + wt + ")";
                    }
                    else
                    {
                        strWhere += " 1=1";
                    }
                }
                else if (whereName == "状态")
                {
                    // 状态 is compared as a number; text that is not a number becomes 0.
                    strWhere += " 状态 =" + toInt(where);
                }
                else if (!string.IsNullOrEmpty(where))
                {
                    // Any other field is searched by substring. The column name is bracket-quoted
                    // with "]" doubled, and the value has its single quotes doubled by safeStr.
                    strWhere += "[" + (whereName ?? "").Replace("]", "]]") + "] like '%" + safeStr(where) + "%'";
                }
                else
                {
                    // With no search value, " 1=1" keeps the condition valid after a date fragment
                    // that ends in " and ".
                    strWhere += " 1=1";
                }

                // Convert.ToInt32 throws if pagesize or page is not numeric.
                Response.Write(createTD("account", "id", Convert.ToInt32(pagesize), Convert.ToInt32(page), true, strWhere));
                Response.End();
                return;
            }
            else if (type == "getSelect")
            {
                // Returns the option tags for the search-field dropdown.
                Response.Write(getSearchDr());
                Response.End();
                return;
            }
            else if (type == "shenhe")
            {
                // The id is passed through toInt, so only a whole number reaches the SQL built in
                // shenhe, zuofei and hongchong; text that is not a number becomes 0.
                string id = toInt(Request.QueryString["id"]).ToString();
                Response.Write(shenhe(id));
                Response.End();
                return;
            }
            else if (type == "zuofei")
            {
                string id = toInt(Request.QueryString["id"]).ToString();
                Response.Write(zuofei(id));
                Response.End();
                return;
            }
            else if (type == "hongchong")
            {
                string id = toInt(Request.QueryString["id"]).ToString();
                Response.Write(hongchong(id));
                Response.End();
                return;
            }
            // On postbacks the tree is kept in view state, so it is built only on the first
            // request.
            if (!IsPostBack)
            {
                // "0" is the 上级 value of top-level categories and also makes loadTree add the
                // "全部分类" root node.
                loadTree("0", null);

            }
        }

        /// <summary>
        /// Doubles single quotes so that a value can sit inside a single-quoted SQL literal: a'b
        /// becomes a''b. Null becomes "".
        /// </summary>
        private static string safeStr(string str)
        {
            return str == null ? "" : str.Replace("'", "''");
        }

        /// <summary>
        /// int.TryParse leaves 0 when parsing fails, so null, "" or "12x" all give 0.
        /// </summary>
        private static int toInt(string str)
        {
            int n;
            int.TryParse(str, out n);
            return n;
        }

        /// <summary>
        /// Audits one entry and returns a script string for the client. The entry and its partner
        /// id are read first. Then, inside one transaction, the code flips the status from 0 to 1,
        /// adds the amount to the bank, and for debt entries moves the linked document and partner
        /// totals. Amounts are signed: createTD shows negative amounts in red and adds them to 支出.
        /// </summary>
        private string shenhe(string id)
        {
            bool checkPower = power.get(((LoginUser)Session["login"]).UserID, "财务管理-审核");
            if (!checkPower)
            {
                return msgbox.show("您没有这个权限!");
            }
            SqlConnection conn2 = conn.GetConnection();
            conn2.Open();
            SqlCommand command = new SqlCommand();
            command.Connection = conn2;
            // The command is enlisted in the transaction so that every update below commits or
            // rolls back together.
            SqlTransaction transaction = conn2.BeginTransaction("t");
            command.Transaction = transaction;

            // The entry must exist; with no matching row, Rows[0] throws.
            string strSql = "select a.账务类别,a.单号,a.金额,a.银行账户,a.欠款,b.上级 from account a,accountclass b where b.ID = a.账务类别 and a.id=" + id;
            DataTable table = conn.ExDataTable(strSql);
            string bank = table.Rows[0]["银行账户"].ToString();
            string m = table.Rows[0]["金额"].ToString();
            string o = table.Rows[0]["单号"].ToString();
            // The cast needs 欠款 to hold a non-null boolean.
            bool qiankuan = (bool)table.Rows[0]["欠款"];
            int bigclass = (int)table.Rows[0]["账务类别"];
            table.Clear();
            string suppliterid = "";
            // For debt entries, the partner id comes from the 往来单位 column of the purchase
            // (receipts) or sales (expense) document that shares the entry's 单号.
            if (qiankuan)//是欠款
            {
                if (bigclass == 9)//采购单欠款
                {
                    table = conn.ExDataTable("select 往来单位 from receipts where 单号='" + safeStr(o) + "'");
                }
                else if (bigclass == 8)//销售单欠款
                {
                    table = conn.ExDataTable("select 往来单位 from expense where 单号='" + safeStr(o) + "'");
                }
                suppliterid = table.Rows[0]["往来单位"].ToString();
            }            
            try
            {
                // The condition on 状态=0 is the guard against auditing twice. A second click
                // updates no rows and returns before the bank is touched.
                strSql = "update account set 状态=1 where 状态=0 and  状态=0 and  id = " + id;
                command.CommandText = strSql;
                if (command.ExecuteNonQuery() == 0)
                {
                    return msgbox.show("已经审核过了!");
                }

                // m is inserted as stored. The parentheses keep a negative amount valid SQL: m
                // "-50" gives 金额=金额+(-50).
                strSql = string.Format("update bank set 金额=金额+({0}) where id={1}", m, bank);
                command.CommandText = strSql;
                command.ExecuteNonQuery();

                if (qiankuan)//是欠款
                {
                    if (bigclass == 9)//采购单欠款
                    {
                        // The two updates move opposite ways. With m = -100, 付款金额 rises by 100 and
                        // the supplier's 累计应付款 falls by 100.
                        strSql = "update receipts set 付款金额=付款金额-(" + m + ") where 单号='" + safeStr(o) + "'";
                        command.CommandText = strSql;
                        command.ExecuteNonQuery();
                        strSql = "update supplier set 累计应付款=累计应付款+(" + m + ") where id=" + suppliterid;
                        command.CommandText = strSql;
                        command.ExecuteNonQuery();
                    }
                    else if (bigclass == 8)//销售单欠款
                    {
                        // With m = 100, 收款金额 rises by 100 and 累计应收款 falls by 100.
                        strSql = "update expense set 收款金额=收款金额+(" + m + ") where 单号='" + safeStr(o) + "'";
                        command.CommandText = strSql;
                        command.ExecuteNonQuery();
                        strSql = "update supplier set 累计应收款=累计应收款-(" + m + ") where id=" + suppliterid;
                        command.CommandText = strSql;
                        command.ExecuteNonQuery();
                    }
                }

                // The commit runs only after every update has succeeded. An exception before this
                // point rolls back the status change as well.
                transaction.Commit();

                // With auto "cp", only the message is returned. With "auto", an empty string is
                // returned. Any other value adds refresh() so the client reloads the list.
                string auto = Request.QueryString["auto"];
                string str = "";

                if (auto == "cp")
                {
                    str = msgbox.show("审核成功!");
                }
                else if (auto != "auto")
                {
                    str = msgbox.show("审核成功!");
                    str += "refresh();";
                }
                // Entries without a 单号 are logged under their id.
                if (o == "") { o = id; }
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + o + " 的账务审核成功!");
                return str;
            }
            catch (Exception)
            {
                transaction.Rollback();
                string str = msgbox.show("审核失败!");
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + o + " 的账务审核失败!");
                return str;
            }
            finally
            {
                // The connection is closed on every path that leaves the try, whether success or
                // failure.
                conn2.Close();
            }

        }

        /// <summary>
        /// Reverses an audited entry (状态 1 to 3), running each statement on its own with no
        /// transaction. Debt entries undo here what shenhe did. Entries tied to a purchase,
        /// sales-return, sales, purchase-return or POS document instead return a jQuery $.ajax
        /// script that calls that document page's own hongchong by document id. Entries with no 单号
        /// only have their bank amount taken back.
        /// </summary>
        private string hongchong(string id)
        {
            bool checkPower = power.get(((LoginUser)Session["login"]).UserID, "财务管理-红冲");            
            if (!checkPower)
            {
                return msgbox.show("您没有这个权限!");
            }
            // The status flip comes first and acts as the guard. Zero rows means the entry is
            // missing or not in state 1, and the method fails before any balance changes.
            string strSql = "update account set 状态=3 where 状态=1 and id = " + id;
            int count = conn.ExecuteSQL(strSql);
            if (count <= 0)
            {
                return msgbox.show("红冲失败!");
            }

            // 大类 decides whether the expense branch or the income branch handles the entry.
            strSql = "select a.金额,a.银行账户,a.大类,a.单号,a.账务类别,a.欠款,b.上级 from account a,accountclass b where b.ID = a.账务类别 and a.id=" + id;
            DataTable table = conn.ExDataTable(strSql);
            string bank = table.Rows[0]["银行账户"].ToString();
            string m = table.Rows[0]["金额"].ToString();
            string o = table.Rows[0]["单号"].ToString();
            string type = table.Rows[0]["大类"].ToString();
            bool qiankuan = (bool)table.Rows[0]["欠款"];
            string bigclass = table.Rows[0]["账务类别"].ToString();
            table.Clear();

            string suppliterid = "";
            if (qiankuan)//是欠款
            {
                if (bigclass == "9")//采购单欠款
                {
                    table = conn.ExDataTable("select 往来单位 from receipts where 单号='" + safeStr(o) + "'");
                }
                else if (bigclass == "8")//销售单欠款
                {
                    table = conn.ExDataTable("select 往来单位 from expense where 单号='" + safeStr(o) + "'");
                }
                suppliterid = table.Rows[0]["往来单位"].ToString();
            }

            if (o != "")
            {
                if (type == "支出类")
                {
                    if (qiankuan)//是欠款
                    {
                        if (bigclass == "9")//采购单欠款
                        {
                            // These are the exact inverse of shenhe's purchase-debt updates: 付款金额
                            // rises by m, 累计应付款 falls by m, and the bank falls by m.
                            strSql = "update receipts set 付款金额=付款金额+(" + m + ") where 单号='" + safeStr(o) + "'";
                            int c = conn.ExecuteSQL(strSql);                            
                            strSql = "update supplier set 累计应付款=累计应付款-(" + m + ") where id=" + suppliterid;
                            c += conn.ExecuteSQL(strSql);
                            c += conn.ExecuteSQL("update bank set 金额=金额-(@m) where id=@bank", new SqlParameter("@m", Convert.ToDouble(m)), new SqlParameter("@bank", Convert.ToInt32(bank)));
                            // c adds up the rows hit by all three updates, so the reversal counts
                            // as a success if any of them changed a row.
                            if (c > 0)
                            {
                                string str = msgbox.show("红冲成功!");
                                conn.WriteLog((LoginUser)Session["login"], "将单号:" + o + " 的账务红冲成功!");
                                return str;
                            }
                            else 
                            {
                                string str = msgbox.show("红冲失败!");
                                conn.WriteLog((LoginUser)Session["login"], "将单号:" + o + " 的账务红冲失败!");
                                return str;
                            }

                        }
                    }
                    else if (bigclass == "6")//采购单
                    {
                        // The returned script requests the purchase page with dataType 'script',
                        // so the browser runs whatever that page sends back. The setting cache:
                        // false makes jQuery add a changing query value so the request is not
                        // served from cache. The document id is joined into the URL as a
                        // JavaScript expression.
                        table = conn.ExDataTable("select id from receipts where 单号='" + safeStr(o) + "'");
                        if (table.Rows.Count > 0)
                        {
                            StringBuilder strJs = new StringBuilder();
                            strJs.Append("$.ajax({");
                            strJs.Append("type: 'GET',");
                            strJs.Append("url: '../buy/buy.aspx?type=hongchong&id=' + "+table.Rows[0][0]+",");
                            strJs.Append("cache: false,");
                            strJs.Append("dataType: 'script'");
                            strJs.Append("});");
                            return strJs.ToString();
                        }
                    }
                    else if (bigclass == "4")//销售退货单
                    {
                        table = conn.ExDataTable("select id from receipts where 单号='" + safeStr(o) + "'");
                        if (table.Rows.Count > 0)
                        {
                            StringBuilder strJs = new StringBuilder();
                            strJs.Append("$.ajax({");
                            strJs.Append("type: 'GET',");
                            strJs.Append("url: '../buy/sellback1.aspx?type=hongchong&id=' + " + table.Rows[0][0] + ",");
                            strJs.Append("cache: false,");
                            strJs.Append("dataType: 'script'");
                            strJs.Append("});");
                            return strJs.ToString();
                        }
                    }
                    // Reached when the category matched no branch above or no document with this
                    // 单号 was found.
                    string str2 = msgbox.show("红冲失败!");
                    conn.WriteLog((LoginUser)Session["login"], "将单号:" + o + " 的账务红冲失败!");
                    return str2;
                }
                else
                {
                    if (qiankuan)//是欠款
                    {
                        if (bigclass == "8")//销售单欠款
                        {
                            // These are the inverse of shenhe's sales-debt updates: 收款金额 falls by
                            // m, 累计应收款 rises by m, and the bank falls by m.
                            strSql = "update expense set 收款金额=收款金额-(" + m + ") where 单号='" + safeStr(o) + "'";
                            int c = conn.ExecuteSQL(strSql);                            
                            strSql = "update supplier set 累计应收款=累计应收款+(" + m + ") where id=" + suppliterid;
                            c += conn.ExecuteSQL(strSql);
                            c += conn.ExecuteSQL("update bank set 金额=金额-(@m) where id=@bank", new SqlParameter("@m", Convert.ToDouble(m)), new SqlParameter("@bank", Convert.ToInt32(bank)));
                            if (c > 0)
                            {
                                string str = msgbox.show("红冲成功!");
                                conn.WriteLog((LoginUser)Session["login"], "将单号:" + o + " 的账务红冲成功!");
                                return str;
                            }
                            else 
                            {
                                string str = msgbox.show("红冲失败!");
                                conn.WriteLog((LoginUser)Session["login"], "将单号:" + o + " 的账务红冲失败!");
                                return str;
                            }
                            
                        }
                    }
                    else if (bigclass == "3")//销售单
                    {
                        table = conn.ExDataTable("select id from expense where 单号='" + safeStr(o) + "'");
                        if (table.Rows.Count > 0)
                        {
                            StringBuilder strJs = new StringBuilder();
                            strJs.Append("$.ajax({");
                            strJs.Append("type: 'GET',");
                            strJs.Append("url: '../sell/sell.aspx?type=hongchong&id=' + " + table.Rows[0][0] + ",");
                            strJs.Append("cache: false,");
                            strJs.Append("dataType: 'script'");
                            strJs.Append("});");
                            return strJs.ToString();
                        }
                    }
                    else if (bigclass == "5")//采购退货单
                    {
                        table = conn.ExDataTable("select id from expense where 单号='" + safeStr(o) + "'");
                        if (table.Rows.Count > 0)
                        {
                            StringBuilder strJs = new StringBuilder();
                            strJs.Append("$.ajax({");
                            strJs.Append("type: 'GET',");
                            strJs.Append("url: '../sell/backfactory.aspx?type=hongchong&id=' + " + table.Rows[0][0] + ",");
                            strJs.Append("cache: false,");
                            strJs.Append("dataType: 'script'");
                            strJs.Append("});");
                            return strJs.ToString();
                        }
                    }
                    else if (bigclass == "10")//POS销售单
                    {
                        // POS entries are looked up in the pos table, not in expense.
                        table = conn.ExDataTable("select id from pos where 单号='" + safeStr(o) + "'");
                        if (table.Rows.Count > 0)
                        {
                            StringBuilder strJs = new StringBuilder();
                            strJs.Append("$.ajax({");
                            strJs.Append("type: 'GET',");
                            strJs.Append("url: '../sell/pos1.aspx?type=hongchong&id=' + " + table.Rows[0][0] + ",");
                            strJs.Append("cache: false,");
                            strJs.Append("dataType: 'script'");
                            strJs.Append("});");
                            return strJs.ToString();
                        }
                    }
                    string str2 = msgbox.show("红冲失败!");
                    conn.WriteLog((LoginUser)Session["login"], "将单号:" + o + " 的账务红冲失败!");
                    return str2;
                }
            }

            //退回账户金额
            strSql = string.Format("update bank set 金额=金额-({0}) where id={1}", m, bank);
            // Only entries with an empty 单号 reach this point. The amount that audit added to the
            // bank is subtracted again, and count already includes the row from the status update.
            count += conn.ExecuteSQL(strSql);
            if (count > 0)
            {
                string str = msgbox.show("红冲成功!");
                // refresh() reloads the list only on this path; the delegated paths leave that to
                // the script they return.
                str += "refresh();";
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + o + " 的账务红冲成功!");
                return str;
            }
            else
            {
                string str = msgbox.show("红冲失败!");
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + o + " 的账务红冲失败!");
                return str;
            }

        }

        /// <summary>
        /// Voids an entry that is still unaudited (0 to 2). An audited entry is not changed and has
        /// to go through hongchong instead.
        /// </summary>
        private string zuofei(string id)
        {
            bool checkPower = power.get(((LoginUser)Session["login"]).UserID, "财务管理-作废");
            if (!checkPower)
            {
                return msgbox.show("您没有这个权限!");
            }
            string strSql = "update account set 状态=2 where 状态=0 and id = " + id;
            int count = conn.ExecuteSQL(strSql);
            // The 单号 is read only for the log. An id with no matching row makes Rows[0] throw.
            DataTable table = conn.ExDataTable("select 单号 from account where id=" + id);
            string o = table.Rows[0][0].ToString();
            if (count > 0)
            {
                string str = msgbox.show("作废成功!");
                str += "refresh();";
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + o + " 的账务作废成功!");
                return str;
            }
            else
            {
                string str = msgbox.show("作废失败!");
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + o + " 的账务作废失败!");
                return str;
            }

        }


        /// <summary>
        /// Builds the category tree recursively, running one query per node for that node's
        /// children. Nodes directly under the root go under the "全部分类" node at index 0, and deeper
        /// nodes go under the node passed in. Each node calls the client function treeSelect with
        /// its id, and the root calls it with 0.
        /// </summary>
        private void loadTree(string uid, TreeNode treeNode)
        {
            DataTable dt = conn.ExDataTable("select * from accountclass where 上级=" + uid);
            if (uid == "0")
            {
                TreeView1.Nodes.Add(new TreeNode("全部分类", "all", "../images/cnicon_nuvola2_1121955327140.gif", "javascript:treeSelect(0);", ""));
            }
            foreach (DataRow dr in dt.Rows)
            {
                TreeNode tn = new TreeNode();
                tn.Text = dr["全称"].ToString();
                tn.Value = dr["id"].ToString();
                tn.NavigateUrl = "javascript:treeSelect(" + tn.Value + ");";
                if (treeNode == null)
                {
                    TreeView1.Nodes[0].ChildNodes.Add(tn);
                    loadTree(dr["id"].ToString(), tn);
                }
                else
                {
                    treeNode.ChildNodes.Add(tn);
                    loadTree(dr["id"].ToString(), tn);
                }

            }
        }
        /// <summary>
        /// Returns every descendant id of uid in depth-first pre-order, each followed by a comma,
        /// and leaves out uid itself. For a tree 3 → {7 → {12}, 8}, getIdStr("3") returns
        /// "7,12,8,". A leaf returns "".
        /// </summary>
        private string getIdStr(string uid)
        {
            DataTable dtbb = conn.ExDataTable("select id from accountclass where 上级=" + uid);
            StringBuilder str = new StringBuilder();
            foreach (DataRow r in dtbb.Rows)
            {
                str.Append(r["id"] + ",");
                str.Append(getIdStr(r["id"].ToString()));
            }
            return str.ToString();
        }

        /// <summary>
        /// Builds the search-field options from the visible account fields in 排序 order. 账务类别 and 状态
        /// are skipped because they have their own filters: the tree ("id") and the 状态 branch.
        /// </summary>
        private string getSearchDr()
        {
            DataTable table = conn.ExDataTable("select 字段名,显示名 from tableset where 表名='account' and 是否显示=1 order by 排序");
            StringBuilder strDr = new StringBuilder();
            foreach (DataRow row in table.Rows)
            {
                if (row["字段名"].ToString() != "账务类别" && row["字段名"].ToString() != "状态")
                {
                    strDr.Append("<option value=\"" + row["字段名"] + "\">" + row["显示名"] + "</option>");
                }
            }
            return strDr.ToString();
        }

        private string delete()
        {
            string strJs = "";
            DateTime time1 = DateTime.Now.AddDays(-30);
            string strSql = string.Format("delete from account where 操作时间 <'" + time1 + "'");
            int i = conn.ExecuteSQL(strSql);
            if (i > 0)
            {
                strJs = msgbox.show("删除成功!受影响数据" + i + "条。");
                strJs += js.frames_refresh();
                conn.WriteLog((LoginUser)Session["login"], "删除了30天前的账务数据!");
            }
            else if (i == 0)
            {
                strJs = msgbox.show("没有超过30天的数据!");
                strJs += js.frames_refresh();
                conn.WriteLog((LoginUser)Session["login"], "尝试删除30天前的账务数据,但没有超过30天的数据!");
            }
            else
            {
                strJs = msgbox.show("删除失败!");
                conn.WriteLog((LoginUser)Session["login"], "删除30天前的账务数据失败!");
            }

            return strJs;
        }

        /// <summary>
        /// Returns the table rows for one page followed by "&lt;RecordCount&gt;" and the page
        /// count, which the client splits apart. Three totals rows follow the data: this page, all
        /// pages under the current filter, and the whole table. Each shows 收入, 支出 and 盈亏 for
        /// audited entries only.
        /// </summary>
        private string createTD(string tbName, string fldName, int pageSize, int pageIndex, bool orderType, string strWhere)
        {
            int pageCount;
            tableStr tableStr = table.GetTable("account", false, false);
            // id is put first so that column 0 of each row is always the id, rendered on its own
            // before the loop that starts at k = 1.
            tableStr.DataStr = "id," + tableStr.DataStr;
            bool isState = false;
            // 状态 is added when it is not displayed, because the action buttons depend on it.
            // isState marks it so its cell is not rendered.
            if (tableStr.DataStr.IndexOf("状态") == -1)
            {
                tableStr.DataStr = tableStr.DataStr + ",状态";
                isState = true;
            }
            DataTable dt = page.pagination(tbName, tableStr.DataStr, fldName, pageSize, pageIndex, orderType, strWhere, out pageCount);
            StringBuilder str = new StringBuilder();
            string[] strArr = tableStr.DataStr.Split(','); //应显示的字段数组
            int len = strArr.Length;
            str.Append(tableStr.ThStr);
            // The last five characters "</tr>" are cut from the header so that the 操作 header cell
            // can go before the row closes again.
            str.Remove(tableStr.ThStr.Length - 5, 5);
            str.Append("<th class=\"thleftbg thleft\" style=\"width:60px\">操作</th></tr>");
            int state = 0; string stateStr = "";
            double zccount=0, gccount=0;
            // Widths are read in the same 排序 order as the display columns. Index k-1 lines them up
            // because strArr[0] is the id that was put first.
            DataTable dtwidth = conn.ExDataTable("select 显示宽度 from tableset where 表名='account' and 是否显示=1 order by 排序 asc");
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    str.Append("<tr class='overRow'>");
                    string id = dt.Rows[i]["id"].ToString();
                    str.Append("<td>");
                    str.Append(id);
                    str.Append("</td>");
                    for (int k = 1; k < len; k++) //除id以外显示的字段
                    {
                        if (isState && strArr[k] == "状态")
                        {
                            // A hidden 状态 still sets state for this row's buttons, and it adds no
                            // cell.
                            state = (int)dt.Rows[i][k];
                        }
                        else
                        {
                            str.Append("<td><div class=\"cutDiv\" style=\"width:" + dtwidth.Rows[k-1][0] + "px\">");
                            if (strArr[k] == "操作时间")
                            {
                                str.Append(((DateTime)dt.Rows[i][k]).ToString("yyyy-MM-dd HH:mm:ss"));
                            }
                            else if (strArr[k] == "大类")
                            {
                                if (dt.Rows[i][k].ToString() == "收入类")
                                {
                                    str.Append("<font color=\"blue\">" + dt.Rows[i][k] + "</font>");
                                }
                                else
                                {
                                    str.Append("<font color=\"red\">" + dt.Rows[i][k] + "</font>");
                                }
                            }
                            else if (strArr[k] == "账务类别")
                            {
                                str.Append(HttpUtility.HtmlEncode(getclassName(dt.Rows[i][k].ToString())));
                            }
                            else if (strArr[k] == "银行账户")
                            {
                                str.Append(HttpUtility.HtmlEncode(getbankName(dt.Rows[i][k].ToString())));
                            }
                            else if (strArr[k] == "金额")
                            {
                                if (dt.Rows[i][k].ToString() == "")
                                {
                                    str.Append("0.00");
                                }
                                else
                                {
                                    // The cast needs the 金额 column to be a double.
                                    double up = (double)dt.Rows[i][k];
                                    if (up > 0)
                                    {
                                        str.Append("<font color=\"blue\">" + up.ToString("C") + "</font>");
                                        // Only audited rows (状态 1) count in the page totals.
                                        // Positive amounts go to 收入 (gccount) and negative ones to
                                        // 支出 (zccount). Reading 状态 by name works because createTD
                                        // makes sure the column is present.
                                        if ((int)dt.Rows[i]["状态"] == 1)
                                        {
                                            gccount += up;
                                        }                                        
                                    }
                                    else if (up == 0)
                                    {
                                        str.Append(Convert.ToDouble("0.00").ToString("C"));
                                    }
                                    else
                                    {
                                        str.Append("<font color=\"red\">" + up.ToString("C") + "</font>");
                                        if ((int)dt.Rows[i]["状态"] == 1)
                                        {
                                            zccount += up;
                                        }
                                    }
                                }
                            }
                            else if (strArr[k] == "状态")
                            {
                                state = (int)dt.Rows[i][k];

                                if (state == 0)
                                {
                                    stateStr = "未审核";

                                }
                                else if (state == 1)
                                {
                                    stateStr = "已审核";
                                }
                                else if (state == 2)
                                {
                                    stateStr = "已作废";
                                }
                                else if (state == 3)
                                {
                                    stateStr = "已红冲";
                                }
                                // The icon name is built from the state, for example state 2 gives
                                // _sh2.gif.
                                str.Append("<img src=\"../images/_sh" + state + ".gif\" tip=\"" + stateStr + "\"></img>");
                            }
                            else
                            {
                                str.Append(HttpUtility.HtmlEncode(dt.Rows[i][k].ToString()));
                            }
                            str.Append("</div></td>");
                        }
                    }
                    str.Append("<td>");
                    // Only state 0 enables audit and void, and only state 1 enables reversal.
                    // States 2 and 3 show all three icons greyed out.
                    if (state == 0)
                    {
                        str.Append("<img src=\"../images/sh1.gif\" tip=\"审核\" onclick=\"shenhe(" + id + ");\" class=\"imgButton\"></img>");
                        str.Append("<img src=\"../images/sh2.gif\" tip=\"作废\" onclick=\"zuofei(" + id + ");\"  class=\"imgButton\"></img>");
                        str.Append("<img src=\"../images/sh3c.gif\"></img>");

                    }
                    else if (state == 1)
                    {
                        str.Append("<img src=\"../images/sh1c.gif\"></img>");
                        str.Append("<img src=\"../images/sh2c.gif\"></img>");
                        str.Append("<img src=\"../images/sh3.gif\" tip=\"红冲\" onclick=\"hongchong(" + id + ");\"  class=\"imgButton\"></img>");
                    }
                    else
                    {
                        str.Append("<img src=\"../images/sh1c.gif\"></img>");
                        str.Append("<img src=\"../images/sh2c.gif\"></img>");
                        str.Append("<img src=\"../images/sh3c.gif\"></img>");
                    }

                    str.Append("</td>");

                    str.Append("</tr>");
                    str.Append("\n\r");
                    if (i == dt.Rows.Count - 1)
                    {
                        // 盈亏 is the plain sum because expenses are negative: 500 of income and
                        // -200 of expense give 300.
                        str.Append("<tr><td colspan=\"" + (len + 1) + "\" style=\"padding:0\"><div class=\"tj\"><img src=\"../images/tj.gif\"></img><label class=\"tjlabel\">当前页统计</label><label>收入：</label><label class=\"srmoney\">" + gccount.ToString("C") + "</label><label>支出：</label><label class=\"zcmoney\">" + zccount.ToString("C") + "</label><label>盈亏：</label><label class=\"ykmoney\">" + (gccount + zccount).ToString("C") + "</label></div></td></tr>");
                    }
                }
            }
            else
            {
                str.Append("<tr><td style=\"width:1%\"></td><td>没有数据</td></tr>");
            }
            // An empty condition becomes 1=1 so that the "and" joins below stay valid.
            if (strWhere == "") { strWhere = "1=1"; }
            zccount = 0; gccount = 0;
            // Unlike the page totals, which split by sign, these totals split by 大类 and cover
            // every page under the current filter.
            string strSql = "select sum(金额) from account where 状态=1 and 大类='收入类' and " + strWhere;
            dt = conn.ExDataTable(strSql);
            // SUM over no rows gives NULL, which shows up as "", so the total stays 0.
            if (dt.Rows.Count > 0 && dt.Rows[0][0].ToString() != "")
            {
                gccount = (double)dt.Rows[0][0];
            }
            dt.Clear();
            strSql = "select sum(金额) from account where 状态=1 and 大类='支出类' and " + strWhere;
            dt = conn.ExDataTable(strSql);
            if (dt.Rows.Count > 0 && dt.Rows[0][0].ToString() != "")
            {
                zccount = (double)dt.Rows[0][0];
            }
            str.Append("<tr><td colspan=\"" + (len + 1) + "\" style=\"padding:0\"><div class=\"tj\"><img src=\"../images/tj.gif\"></img><label class=\"tjlabel\">当前条件统计</label><label>收入：</label><label class=\"srmoney\">" + gccount.ToString("C") + "</label><label>支出：</label><label class=\"zcmoney\">" + zccount.ToString("C") + "</label><label>盈亏：</label><label class=\"ykmoney\">" + (gccount + zccount).ToString("C") + "</label></div></td></tr>");

            zccount = 0; gccount = 0;
            // The same totals over the whole table, with no filter.
            strSql = "select sum(金额) from account where 状态=1 and 大类='收入类' ";
            dt = conn.ExDataTable(strSql);
            if (dt.Rows.Count > 0 && dt.Rows[0][0].ToString() != "")
            {
                gccount = (double)dt.Rows[0][0];
            }
            dt.Clear();
            strSql = "select sum(金额) from account where 状态=1 and 大类='支出类' ";
            dt = conn.ExDataTable(strSql);
            if (dt.Rows.Count > 0 && dt.Rows[0][0].ToString() != "")
            {
                zccount = (double)dt.Rows[0][0];
            }
            str.Append("<tr><td colspan=\"" + (len + 1) + "\" style=\"padding:0\"><div class=\"tj\"><img src=\"../images/tj.gif\"></img><label class=\"tjlabel\">所有数据统计</label><label>收入：</label><label class=\"srmoney\">" + gccount.ToString("C") + "</label><label>支出：</label><label class=\"zcmoney\">" + zccount.ToString("C") + "</label><label>盈亏：</label><label class=\"ykmoney\">" + (gccount + zccount).ToString("C") + "</label></div></td></tr>");

            dt.Clear();
            // The client reads the page count that follows this marker.
            str.Append("<RecordCount>" + pageCount);

            return str.ToString();
        }
        /// <summary>
        /// Looks up one category's 全称, one query per call, so each rendered row runs its own
        /// lookup. An empty or unknown id gives "".
        /// </summary>
        private string getclassName(string ID)
        {
            if (ID == "") { return ""; }
            DataTable tb = conn.ExDataTable("select 全称 from accountclass where id =" + ID);
            if (tb.Rows.Count > 0)
            {
                return tb.Rows[0][0].ToString();
            }
            return "";
        }
        /// <summary>
        /// Same lookup as getclassName, on the bank table.
        /// </summary>
        private string getbankName(string ID)
        {
            if (ID == "") { return ""; }
            DataTable tb = conn.ExDataTable("select 全称 from bank where id =" + ID);
            if (tb.Rows.Count > 0)
            {
                return tb.Rows[0][0].ToString();
            }
            return "";
        }
        /// <summary>
        /// Returns a comma-separated list of ids of banks whose 全称 contains str; two matches with
        /// ids 2 and 5 give "2,5". It returns "" for empty input or no match, and the caller then
        /// drops the bank filter.
        /// </summary>
        private string getBankID(string str)
        {
            if (str == "") { return ""; }
            DataTable table = conn.ExDataTable("select id from bank where 全称 like '%" + safeStr(str) + "%'");
            StringBuilder strId = new StringBuilder();
            foreach (DataRow row in table.Rows)
            {
                strId.Append(row["id"] + ",");
            }
            // The trailing comma is cut so that the list fits straight into "in (...)".
            if (strId.Length > 0) { strId.Remove(strId.Length - 1, 1); }
            if (table.Rows.Count == 0) { return ""; }
            return strId.ToString();
        }
    }
}
