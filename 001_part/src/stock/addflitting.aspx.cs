/*
 * Backs the stock-transfer (库存调拨) entry page through AJAX requests, after checking for a login and
 * the 库存调拨-开单 permission. type=loadproduct returns script that inserts editable detail rows for
 * the chosen units. Each row uses getMoney for the average cost and getUnit for the unit options.
 * type=add saves an order sent as one delimited string: add numbers it from listSet unless it is a
 * back-entry (补单), then inserts the header into flitting and the lines into flittingDetail. It
 * then advances the serial and returns client script for approval, printing and reload. sqlText,
 * sqlNumber and sqlIdList shape values before they are concatenated into SQL.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace 进销存高级版.stock
{
    public partial class addflitting : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Response.Cache.SetCacheability(HttpCacheability.NoCache);//不再客户端缓存，每次都要从server端获取
            if (Session["login"] == null)
            {
                // Without a login, only the redirect alert script is registered and nothing else
                // runs.
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            bool hasPower = power.get(((LoginUser)(Session["login"])).UserID, "库存调拨-开单");
            if (!hasPower)
            { ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower2("您没有这个权限!"), true); return; }

            string type = Request.QueryString["type"];
            string productID = Request.QueryString["productID"];
            // Server.UrlDecode is applied on top of the query-string decoding already done by
            // Request.QueryString.
            string addStr = Server.UrlDecode(Request.QueryString["addStr"]);

            if (type == "loadproduct")
            {
                string depot = Request.QueryString["depot"];
                // An empty productID writes nothing; the request then falls through and the page
                // renders normally.
                if (productID != "")
                {
                    Response.Write(loadproduct(productID, depot));
                    Response.End();
                    return;
                }
            }else if (type == "add")
            {
                Response.Write(add(addStr));
                Response.End();
            }
        }
        /// <summary>
        /// addStr is header Φ lines. The header's θ fields are: 0 number (overwritten here), 1
        /// date, 2 typed number, 3 back-entry flag, 4 creator, 5 salesperson, 6 outgoing depot, 7
        /// incoming depot, 8 remark. Lines are separated by τ, each holding θ fields 0 to 10, of
        /// which field 8 is never read. Empty input, or a string that does not split into exactly
        /// two parts on Φ, returns "".
        /// </summary>
        private string add(string addStr)
        {
            if(addStr!="")
            {
                string[] str_all = addStr.Split('Φ');
                if (str_all.Length == 2)
                {
                    string[] str_head = str_all[0].Split('θ');
                    string[] str_body = str_all[1].Split('τ');

                    // The header needs at least nine fields; fewer throws IndexOutOfRangeException
                    // here.
                    if (string.IsNullOrEmpty(str_head[6]) || string.IsNullOrEmpty(str_head[7]))
                    {
                        return msgbox.show("调出调入仓库不能为空!"); 
                    }
                    if (string.IsNullOrEmpty(str_head[5]))
                    {
                        return msgbox.show("业务员不能为空!"); 
                    }
                    // Convert.ToBoolean accepts only true or false in any case; other text throws
                    // FormatException.
                    if (!Convert.ToBoolean(str_head[3]))//如果补单为false
                    {
                        DataTable dt = conn.ExDataTable("select * from listSet where 单据类型='库存调拨'");
                        if (dt.Rows.Count > 0)
                        {
                            // The number is 单据标识 + 分隔符1 + now in 日期格式 + 分隔符2 + the formatted
                            // serial. For example, with "DB", "-", "yyyyMMdd" and an empty 分隔符2,
                            // it reads DB-yyyyMMdd followed by the serial text.
                            StringBuilder listNumber = new StringBuilder();//生成单据编号
                            listNumber.Append(dt.Rows[0]["单据标识"].ToString().Trim());
                            listNumber.Append(dt.Rows[0]["分隔符1"].ToString().Trim());
                            if (dt.Rows[0]["日期格式"].ToString() != "")
                            {
                                listNumber.Append(DateTime.Now.ToString(dt.Rows[0]["日期格式"].ToString()).Trim());
                            }
                            listNumber.Append(dt.Rows[0]["分隔符2"].ToString().Trim());
                            // 流水号日期 is cast directly, so a NULL there throws InvalidCastException.
                            DateTime dtms = (DateTime)dt.Rows[0]["流水号日期"];//上次流水号日期
                            bool istrue = false;
                            DateTime dtmsnow = System.DateTime.Now;//现在的流水号日期
                            istrue = fn._检测流水号(dtms, dt.Rows[0]["流水号清零方式"].ToString());
                            // When the check says the serial must restart, the stored serial is
                            // set to 0 with the current time and 0 is used. Otherwise the stored
                            // 流水号 is used as is. The stored value is raised only after the header
                            // insert succeeds, so it always holds the serial the next order will
                            // take.
                            if (istrue)
                            {
                                // The timestamp goes into the SQL text in the server's current
                                // culture format.
                                conn.ExecuteSQL("update listSet set 流水号=0,流水号日期='" + dtmsnow + "' where 单据类型='库存调拨'");
                                listNumber.Append(fn._取得流水号((int)dt.Rows[0]["流水号格式"], 0).Trim());
                            }
                            else
                            {
                                listNumber.Append(fn._取得流水号((int)dt.Rows[0]["流水号格式"], (int)dt.Rows[0]["流水号"]).Trim());
                            }
                            str_head[0] = listNumber.ToString();//最后的生成结果
                        }
                        else
                        {
                            return msgbox.show("生成单据编号失败!");
                        }
                    }
                    else
                    {
                        // Back-entry orders keep the number the user typed in header field 2.
                        str_head[0] = str_head[2];
                    }
                    // A duplicate number is rejected before any insert; the check and the insert
                    // are separate statements.
                    int c = (int)conn.ExecuteScalarSQL("select count(*) from flitting where 单号='" + sqlText(str_head[0]) + "'");
                    if (c > 0)
                    {
                        return msgbox.show("已经存在这个编号!");
                    }
                    string sqlStr = "insert into flitting (单号,制单日期,补单,制单人,业务员,调出仓库,调入仓库,备注,状态) values ('{0}','{1}',{2},{3},{4},{5},{6},'{7}',0)";
                    // New orders always start with 状态 0, 补单 is written as 1 or 0, and numeric
                    // fields that fail to parse are stored as NULL.
                    sqlStr = string.Format(sqlStr, sqlText(str_head[0]), sqlText(str_head[1]), (str_head[3].ToLower() == "true" ? 1 : 0), sqlNumber(str_head[4]), sqlNumber(str_head[5]), sqlNumber(str_head[6]), sqlNumber(str_head[7]),
                        sqlText(str_head[8]));
                    int result = conn.ExecuteSQL(sqlStr);
                    if (result > 0)//头部插入成功
                    {
                        if (!Convert.ToBoolean(str_head[3]))
                        {
                            // Only generated numbers consume a serial; back-entry numbers leave
                            // listSet unchanged.
                            conn.ExecuteSQL("update listSet set 流水号=流水号+1 where 单据类型='库存调拨'");
                        }
                        // Each line needs at least eleven θ fields. Line inserts are not checked,
                        // and lines point to the header through 单据编号, the order number, not
                        // through its id.
                        foreach (string str in str_body)
                        {
                            string[] str_mx = str.Split('θ');
                            sqlStr = "insert into flittingDetail (商品编码,条形码,商品名称,单位比率,规格,原成本价,调拨单价,数量,备注,商品ID,单据编号) values ('{0}','{1}','{2}',{3},'{4}',{5},{6},{7},'{8}',{9},'{10}')";
                            sqlStr = string.Format(sqlStr, sqlText(str_mx[0]), sqlText(str_mx[1]), sqlText(str_mx[2]), sqlNumber(str_mx[3]), sqlText(str_mx[4]), sqlNumber(str_mx[5]), sqlNumber(str_mx[6]), sqlNumber(str_mx[7]), sqlText(str_mx[9]), sqlNumber(str_mx[10]), sqlText(str_head[0]));
                            conn.ExecuteSQL(sqlStr);
                        }
                        DataTable dt1 = conn.ExDataTable("select 直接审核,直接打印 from config");
                        bool auto = false;
                        bool print = false;//直接打印标记
                        string s_print_ID = "";
                        string s_print_listNum = "";
                        if (dt1.Rows.Count > 0)
                        {
                            // Both flags stay false when config has no row; the casts need
                            // non-NULL bit values.
                            auto = (bool)dt1.Rows[0]["直接审核"];
                            print = (bool)dt1.Rows[0]["直接打印"];
                        }
                        dt1.Clear();
                        // Reads back the saved row by its number to get the id used for approval
                        // and the number used for printing. The descending order picks the newest
                        // row.
                        dt1 = conn.ExDataTable("select top 1 id,单号 from flitting where 单号=@no order by id desc", new SqlParameter("@no", str_head[0]));//获取刚才插入的那个ID 用于打印
                        if (dt1.Rows.Count > 0)
                        {
                            s_print_ID = dt1.Rows[0]["id"].ToString();
                            s_print_listNum = dt1.Rows[0]["单号"].ToString();
                        }
                        // The returned text is JavaScript the caller runs: close the top-level
                        // dialog and show the success message, then handle approval, printing and
                        // reload.
                        string s = "";
                        s += "window.top.Dialog.close();";
                        s += msgbox.show("调拨成功!");
                        if (auto)
                        {
                            s += "$.ajax({";
                            s += "type: 'GET',";
                            // With 直接审核 set, the script asks flitting.aspx to approve the new id.
                            // The id is concatenated outside the quotes, so it is evaluated as a
                            // number in the script.
                            s += "url: 'flitting.aspx?type=shenhe&auto=auto&id='+" + s_print_ID + ",";
                            s += "cache: false,";
                            s += "dataType: 'script'";
                            s += "});";
                        }
                        // With 直接打印 set, the page reset and frame refresh run only in the print
                        // request's success callback, and only when the client print object
                        // reports a version. Otherwise nothing reloads.
                        if (print)
                        {
                            //和刷新单据
                            s += "var oldVersion=LODOP.Version;";
                            s += "if(oldVersion!=null){";
                            s += "$.ajax({";
                            s += "type: 'GET',";
                            s += "url: '../reports/flitting.aspx?type=refresh&listNum=" + s_print_listNum+"',";
                            s += "cache: false,";
                            s += "dataType: 'html',";
                            s += "success:function(data){";
                            s += "LODOP.PRINT_INIT(\"销售退货单\");";
                            s += "LODOP.ADD_PRINT_HTM(\"5mm\", \"5mm\", \"190mm\", \"277mm\", data);";
                            s += "LODOP.PRINTA();";
                            s += js.href("addflitting.aspx");              
                            s += js.frames_refresh();
                            s += "}";
                            s += "});";
                            s += "}";
                        }
                        else
                        {
                            s += js.href("addflitting.aspx");
                            s += js.frames_refresh();
                        }
                        string wlistnum=str_head[0];
                        conn.WriteLog((LoginUser)(Session["login"]), "开调拨单"+wlistnum+"成功!");
                        return s;
                    }
                    else
                    {
                        // A failed header insert leaves listSet and flittingDetail untouched and
                        // logs the failure.
                        string s = "";
                        s += msgbox.show("调拨失败!");
                        conn.WriteLog((LoginUser)(Session["login"]), "开调拨单失败!");
                        return s;
                    }
                }
            }
            return "";
        }
        /// <summary>
        /// id is a comma list of unit ids; each unit found becomes one row whose dataID is its
        /// product id. The cost from getMoney fills both the read-only cost cell and the editable
        /// transfer price, and the quantity starts at 1. The rows are encoded as a JavaScript
        /// string and inserted before the .getDetail element. Under IE 6 or 7, empty cells get a
        /// non-breaking space, and replaceSelect() runs last.
        /// </summary>
        private string loadproduct(string id, string depotID)
        {
            DataTable dt = conn.ExDataTable("select a.*,b.商品名称,b.id bid from unit a,product b where a.ID in (" + sqlIdList(id) + ") and a.UID = b.ID");
            StringBuilder sb_ = new StringBuilder();
            string productMoney = "";
            foreach (DataRow dr in dt.Rows)
            {
                productMoney = getMoney(dr["bid"].ToString(), depotID);
                sb_.Append("<tr class=\"listDetail\" dataID=\"" + dr["bid"] + "\">");
                sb_.Append("<td  style=\"width:50px\"><img src=\"../images/listdelete.gif\" onclick=\"deleteDetail(this);\"/></td>");
                sb_.Append("<td class=\"checkEmpty\">" + HttpUtility.HtmlEncode(dr["编码"].ToString()) + "</td>");
                sb_.Append("<td class=\"checkEmpty\">" + HttpUtility.HtmlEncode(dr["条形码"].ToString()) + "</td>");
                sb_.Append("<td class=\"checkEmpty\"><div class=\" cutLen\">" + HttpUtility.HtmlEncode(dr["商品名称"].ToString()) + "</div></td>");
                sb_.Append("<td class=\"_unit\"><div class=\"replaceSelect\">");
                sb_.Append("<select  onchange=\"unitChange(this);\">");
                sb_.Append(getUnit(dr["bid"].ToString()));
                sb_.Append("</select>");
                sb_.Append("</div></td>");
                sb_.Append("<td><input id=\"\" type=\"text\" style=\"width:50px\" class=\"_standard\" value=\"" + HttpUtility.HtmlEncode(dr["规格"].ToString()) + "\"/></td>");
                sb_.Append("<td class=\"_money1\" data=\"" + productMoney + "\">" + productMoney + "</td>");
                sb_.Append("<td><input id=\"\" type=\"text\" style=\"width:40px\" class=\"_money2 _float\" data-f=\"1\" value=\""+productMoney+"\"/></td>");
                sb_.Append("<td><input id=\"\" type=\"text\" style=\"width:40px\" class=\"_count _float\" data-f=\"1\" value=\"1\"/></td>");
                sb_.Append("<td class=\"_quantity\">0</td>");
                sb_.Append("<td><input id=\"\" type=\"text\" style=\"width:100px\" class=\"_remarks\"/></td>");
                sb_.Append("</tr>");
            }
            string s = "$('.getDetail').before('"+HttpUtility.JavaScriptStringEncode(sb_.ToString())+"');";
            s += "if (($.browser.version == 6.0||$.browser.version == 7.0) && $.browser.msie) {";
            s += "$('.checkEmpty').each(function(){";
            s += "if($(this).html()==''){$(this).html('&nbsp');} });";
            s += "}";
            s += "replaceSelect();";
            return s;
        }
        /// <summary>
        /// Average cost is 历史金额 / 历史数量 for the product in that depot, to two decimals; for example,
        /// 250 and 100 give "2.50". A missing row, a NULL or a zero in either column gives "0.00".
        /// The casts need the columns to come back as double.
        /// </summary>
        protected string getMoney(string id, string depotID)
        {
            string sql = "select 历史数量,历史金额 from stock where 商品id=" + id + " and 仓库=" + sqlNumber(depotID);
            DataTable dt = conn.ExDataTable(sql);

            double historyMoney = 0.00;
            double historyAmount = 0.00;
            if (dt.Rows.Count > 0)
            {
                if (dt.Rows[0]["历史金额"].ToString() != "")
                {
                    historyMoney = (double)dt.Rows[0]["历史金额"];//历史金额
                }
                if (dt.Rows[0]["历史数量"].ToString() != "")
                {
                    historyAmount = (double)dt.Rows[0]["历史数量"];//历史数量
                }
                if (historyMoney == 0 || historyAmount == 0)//如果历史金额或历史数量有一个为0 返回
                {
                    return "0.00";
                }
                return (historyMoney / historyAmount).ToString("0.00");
            }
            return "0.00";

        }
        /// <summary>
        /// Lists every unit of the product with the default unit first. Each option's value is
        /// 换算比率, and the barcode, code and spec ride along as attributes that unitChange reads on
        /// the client.
        /// </summary>
        protected string getUnit(string id)//将单个商品的单位加载出来
        {
            StringBuilder _sb = new StringBuilder();
            DataTable dt = conn.ExDataTable("select 单位名称,换算比率,条形码,编码,规格 from unit where uid =" + id + " order by 默认单位 desc");
            foreach (DataRow dr in dt.Rows)
            {
                _sb.Append("<option class=\"sl\" value=\"" + dr["换算比率"] + "\"  条形码=\"" + HttpUtility.HtmlEncode(dr["条形码"].ToString()) + "\" 编码=\"" + HttpUtility.HtmlEncode(dr["编码"].ToString()) + "\" 规格=\"" + HttpUtility.HtmlEncode(dr["规格"].ToString()) + "\">" + HttpUtility.HtmlEncode(dr["单位名称"].ToString()) + "</option>");
            }
            return _sb.ToString();
        }
        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal: O'Neil becomes
        /// O''Neil. null stays null, which string.Format writes as empty text.
        /// </summary>
        private static string sqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary>
        /// Returns the trimmed text if it parses as an invariant-culture number, otherwise the
        /// literal null. " 12.5 " gives "12.5", while "", "abc" and "1,5" give null, because
        /// thousands separators are not allowed.
        /// </summary>
        private static string sqlNumber(string value)
        {
            double d;
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? value.Trim() : "null";
        }
        /// <summary>
        /// Keeps only digits and commas, so "3,5;x" becomes "3,5". null stays null.
        /// </summary>
        private static string sqlIdList(string value)
        {
            if (value == null)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            foreach (char ch in value)
            {
                if ((ch >= '0' && ch <= '9') || ch == ',')
                {
                    sb.Append(ch);
                }
            }
            return sb.ToString();
        }
    }
}
