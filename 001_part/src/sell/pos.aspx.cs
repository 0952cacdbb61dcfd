/*
 * Serves a point-of-sale page whose AJAX calls, chosen by the "type" query value, return
 * JavaScript for the browser to run. A terminal logs in against posm, and its code and password
 * are kept in Session["pos"]. pay requires that entry, and the first page load uses it to restore
 * the terminal settings; lock and unlock keep a password in Session["lock"]. getProduct looks up a
 * barcode and returns either a sale-table row or a choice list. pay builds a document number from
 * listSet and writes the sale header and lines in one transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Text;
using System.Globalization;
namespace 进销存高级版.sell
{
	public class pos : System.Web.UI.Page
	{
		protected HtmlHead Head1;
		protected HtmlForm form1;

		protected void Page_Load(object sender, EventArgs e)
		{

			// Each type branch writes its script and ends the response, so one request runs at
			// most one branch. An unmatched type falls through to the normal page load.
			string type = Request.QueryString["type"];
			if(type == "getProduct")
			{
				string code=Request.QueryString["code"];
				// With exactly one match, getProduct writes and ends the response itself;
				// otherwise its returned script is written here.
				Response.Write(getProduct(code));
				Response.End();
				return;
			}
            if (type == "login")
            {
                string user = Server.UrlDecode(Request.QueryString["code"]);
                string password = Server.UrlDecode(Request.QueryString["pwd"]);
                // An empty code or password is refused without querying. Otherwise getConfig
                // checks them and records the login on success.
                if (user != "" && password != "")
                {
                    Response.Write(getConfig(user, password));
                    Response.End();
                    return;
                }
                else
                {
                    Response.Write("alert('编码或密码错误!');");
                    Response.End();
                    return;
                }
            }
            if (type == "lock")
            {
                string pwd = Request.QueryString["pwd"];
                if (Session["lock"] == null)//已经锁定时保留原来的锁定密码
                {
                    Session["lock"] = pwd;//锁定密码留在服务器
                }
                Response.Write("locked();");
                Response.End();
                return;
            }
            if (type == "unlock")
            {
                string pwd = Request.QueryString["pwd"];
                if (Session["lock"] == null)
                {
                    Response.Write("alert('解锁错误！');");
                    Response.End();
                    return;
                }
                // Only an exact match clears the lock; a wrong password leaves Session["lock"] in
                // place.
                if (pwd == (string)Session["lock"])
                {
                    Session.Remove("lock");//解除锁定
                    Response.Write("unlocked();");
                    Response.End();
                    return;
                }
                else
                {
                    Response.Write("alert('密码错误！');");
                    Response.End();
                    return;
                }
            }
            if (type == "pay")
            {
                // pay reads Session["pos"] to check immediate approval, so a terminal login is
                // required first.
                if (Session["pos"] == null)//POS终端还没登录
                {
                    Response.Write("alert('还没登录或登录超时!请重新登录!');$('#accounts').hide();$('#login').show();$('#loginCode').focus();");
                    Response.End();
                    return;
                }
                string str = Server.UrlDecode(Request.QueryString["addstr"]);
                Response.Write(pay(str));
                Response.End();
                return;
            }
            if (!IsPostBack)
            {
                Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                //加载的时候检查一下是否锁定
                if (Session["lock"] != null)
                {
                    // Registered before the login script, so a locked page shows the lock screen
                    // again after reload.
                    ClientScript.RegisterClientScriptBlock(this.GetType(), "", "locked();", true);
                }
                //已经登录的POS终端重新载入它的设置
                if (Session["pos"] != null)
                {
                    string[] login = (string[])Session["pos"];
                    // getConfig runs again with the saved code and password, so the settings
                    // script is replayed on page ready and Session["pos"] is stored again.
                    ClientScript.RegisterStartupScript(this.GetType(), "login", "$(function(){" + getConfig(login[0], login[1]) + "});", true);
                }
                getDr();
            }
		}
        private string getConfig(string code, string pwd)
        {
            // Exactly one matching row counts as a login; zero or several rows give the error
            // script.
            DataTable dt = conn.ExDataTable("select * from posm where 编码='" + sqlText(code) + "' and 密码='" + sqlText(pwd) + "'");
            if (dt.Rows.Count == 1)
            {
                string yewuyName = dt.Rows[0]["默认业务员"].ToString();
                string xianjinpaymentmodeID = dt.Rows[0]["现金支付方式"].ToString();
                string yinhangpaymentmodeID = dt.Rows[0]["银行卡支付方式"].ToString();
                string printtype = dt.Rows[0]["打印方式"].ToString();
                string depotID = dt.Rows[0]["出货仓库"].ToString();
                string shenhe = dt.Rows[0]["立即审核"].ToString();
                string posID = dt.Rows[0]["id"].ToString();
                string returnStr = string.Empty;
                // Each setting becomes an attribute on #config in the returned script, keyed by a
                // short Chinese name or posID.
                returnStr += "$('#config').attr('业务员','" + yewuyName + "');";
                returnStr += "$('#config').attr('现金','" + xianjinpaymentmodeID + "');";
                returnStr += "$('#config').attr('银行','" + yinhangpaymentmodeID + "');";
                returnStr += "$('#config').attr('打印','" + printtype + "');";//打印方式
                returnStr += "$('#config').attr('仓库','" + depotID + "');";
                returnStr += "$('#config').attr('审核','" + shenhe + "');";
                returnStr += "$('#config').attr('posID','" + posID + "');";
                returnStr += "hideMask();";
                returnStr += "$('#login').hide();";
                returnStr += "$('#codeInput').focus();";
                // Stored only on success, and this is the value the pay branch and the page reload
                // check for.
                Session["pos"] = new string[] { code, pwd };//终端登录留在服务器的会话里
                return returnStr;
            }
            else
            {
                // On failure, the code field is refocused and selected and the password field is
                // cleared.
                return "alert('编码或密码错误!');$('#loginCode').focus().select();$('#loginPwd').val('');";
            }

        }
		private string getProduct(string code)//code:输入框的编码
		{
            if (code != "")//扫描的时候有时在回车后会得到一个空这时走的是条码编号读取最新的(就输入当前实例了)
            {
                // One barcode can match several unit rows, each joined to its product for the
                // name; a unit with no product gives an empty name.
                string sql1 = "select a.uid,a.条形码,b.商品名称,a.单位名称,a.规格,a.零售价,a.换算比率 from unit a left join product b  on a.UID=b.ID  where a.条形码='" + sqlText(code) + "'";
                DataTable dt = conn.ExDataTable(sql1);
                if (dt.Rows.Count > 0)
                {
                    string resultStr = "";
                    StringBuilder str = new StringBuilder();
                    if (dt.Rows.Count == 1)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            // data holds the product id and data1 the conversion ratio, taken from
                            // the unit row.
                            str.Append("<tr data=\"" + dr["uid"]+"\"");
                            str.Append(" data1=\""+dr["换算比率"]+"\">");
                            str.Append("<td>");//checkbox
                            str.Append("</td>");
                            str.Append("<td>");//条形码
                            str.Append(html(dr["条形码"].ToString()));
                            str.Append("</td>");
                            str.Append("<td>");//商品名称
                            str.Append(dr["商品名称"].ToString() == "" ? "&nbsp;" : html(dr["商品名称"].ToString()));
                            str.Append("</td>");
                            str.Append("<td>");//单位
                            str.Append(dr["单位名称"].ToString() == "" ? "&nbsp;" : html(dr["单位名称"].ToString()));
                            str.Append("</td>");
                            str.Append("<td>");//规格
                            str.Append(dr["规格"].ToString() == "" ? "&nbsp;" : html(dr["规格"].ToString()));
                            str.Append("</td>");
                            str.Append("<td>");//单价
                            str.Append(dr["零售价"].ToString() == "" ? "&nbsp;" : dr["零售价"].ToString());
                            str.Append("</td>");
                            // Quantity always starts at 1, and the last cell repeats 零售价.
                            str.Append("<td class=\"_count\">");//数量
                            str.Append("1");
                            str.Append("</td>");
                            str.Append("<td style=\"border-right:0;\">");//折扣
                            str.Append(dr["零售价"].ToString() == "" ? "&nbsp;" : dr["零售价"].ToString());
                            str.Append("</td>");
                            str.Append("</tr>");
                        }
                        // The row markup is placed inside a single-quoted script string, which is
                        // why text fields go through html().
                        resultStr += ("$('#posTable tbody').append('" + str + "');");
                        resultStr += ("$('#codeInput').val('');");
                        resultStr += ("total();");
                        // This path writes and ends the response itself instead of returning a
                        // string.
                        Response.Write(resultStr);
                        Response.End();
                    }
                    else
                    {
                        int count=0;
                        foreach (DataRow dr in dt.Rows)
                        {
                            string code1 = html(dr["条形码"].ToString());
                            string productName1 = html(dr["商品名称"].ToString());
                            string unit1 = html(dr["单位名称"].ToString());
                            string spec1 = html(dr["规格"].ToString());
                            string price1 = dr["零售价"].ToString();
                            // Only the first option gets the TrSelect class, so the choice list
                            // opens with the first match highlighted.
                            string style = " class=\"TrSelect\" ";
                            if (count!=0)
                            {
                                style = "";
                            }
                            // Each option keeps its fields as attributes on the row, while its
                            // visible cells show only name, unit and price.
                            string trStr = "<tr data=\"" + dr["uid"] + "\"  data1=\"" + dr["换算比率"] + "\" 条形码=\"{0}\" 商品名称=\"{1}\" 单位=\"{2}\" 规格=\"{3}\" 零售价=\"{4}\" {5}>";
                            str.Append(string.Format(trStr, code1, productName1, unit1, spec1, price1, style));
                            str.Append("<td>");//名称
                            str.Append(productName1 == "" ? "&nbsp;" : productName1);
                            str.Append("</td>");
                            str.Append("<td>");//单位
                            str.Append(unit1 == "" ? "&nbsp;" : unit1);
                            str.Append("</td>");
                            str.Append("<td>");//单价
                            str.Append(price1 == "" ? "&nbsp;" : price1);
                            str.Append("</td>");
                            str.Append("</tr>");
                            count++;
                        }
                        resultStr += ("$('#multiTable tbody').append('" + str + "');");
                        resultStr += ("$('#multiProduct').show();");
                        resultStr += ("showMask();");
                        resultStr += ("$('#codeInput').blur();");
                        resultStr += ("multiHotKeys();");
                        return resultStr;
                    }

                }
                else
                {
                    // No match writes a message into the input and selects it, so the next scan
                    // replaces it.
                    return "$('#codeInput').val('没有这件商品').select();";
                }
            }
            // An empty code returns an empty script, so the browser does nothing.
            return "";
		}
		private void getDr()
		{
			if (Session["login"] == null)
			{
				return;
			}
			DataTable dt = new DataTable();
			dt = conn.ExDataTable("select 仓库权限 from config");
			string typeStr = string.Empty;
			if (dt.Rows.Count > 0)
			{
				// 仓库权限 is cast straight to bool, so it must be a non-null bit.
				bool depotPower = (bool)dt.Rows[0][0];
				if (depotPower == true)
				{
					dt.Clear();
					// Collects the depots managed by the logged-in user into an id filter. For
					// example, depots 2 and 5 give " and id in (2,5) ", and no depots gives " and
					// id in (-1) ".
					dt = conn.ExDataTable("select b.仓库 from users a left join depotManager b on a.ID = b.管理员 where 管理员="+((LoginUser) Session["login"]).UserID);
					if (dt.Rows.Count > 0)
					{
						StringBuilder dtpowersql = new StringBuilder();
						foreach (DataRow dr in dt.Rows)
						{
							dtpowersql.Append(dr["仓库"] + ",");
						}
						dtpowersql.Remove( dtpowersql.Length-1,1);
						typeStr += " and id in (" + dtpowersql + ") ";
					}
					else
					{
						typeStr += " and id in (-1) ";
					}
				}
			}
		}
        /// <summary>
        /// 付款  方法
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string pay(string str)
        {
            // Every command below runs on this connection and transaction, so the header, the
            // lines and the counter increment commit together or not at all.
            SqlConnection SqlConn = conn.GetConnection();
            SqlConn.Open();
            SqlTransaction tran = SqlConn.BeginTransaction("transaction");//单号、主表和明细在一个事务里
            try
            {
                string returnStr = string.Empty;
                //得到单据id:先在事务里锁住POS端这一行,两台POS机不会同时取到同一个流水号
                SqlCommand SqlCmd = new SqlCommand("update listSet set 流水号=流水号 where 单据类型='POS端'", SqlConn, tran);
                SqlCmd.ExecuteNonQuery();
                SqlCmd.CommandText = "select * from listSet where 单据类型='POS端'";
                DataTable dt = new DataTable();
                new SqlDataAdapter(SqlCmd).Fill(dt);
                StringBuilder maxid = new StringBuilder();
                if (dt.Rows.Count > 0)
                {
                    // The number is built as 单据标识 + 分隔符1 + the current time in 日期格式 (left out when
                    // that format is empty) + 分隔符2 + the formatted serial.
                    maxid.Append(dt.Rows[0]["单据标识"].ToString().Trim());//单据标识
                    maxid.Append(dt.Rows[0]["分隔符1"].ToString().Trim());//分割符1
                    if (dt.Rows[0]["日期格式"].ToString() != "")
                    {//日期格式
                        maxid.Append(DateTime.Now.ToString(dt.Rows[0]["日期格式"].ToString()).Trim());
                    }
                    maxid.Append(dt.Rows[0]["分隔符2"].ToString().Trim());//分割符2
                    DateTime dateTemp1 = (DateTime)dt.Rows[0]["流水号日期"];//流水号最近一次更新时间
                    bool f = false;
                    DateTime dt1 = DateTime.Now;
                    f = fn._检测流水号(dateTemp1, dt.Rows[0]["流水号清零方式"].ToString());
                    if (f == true)//如果f等于true，说明是跨天了得把流水号清零了
                    {
                        // On a reset, the counter becomes 0 with the current time, and this sale
                        // uses serial 0. The increment before commit then leaves 1. Without a
                        // reset, serial N is used and N+1 is stored, so the column always holds
                        // the next serial.
                        SqlCmd.CommandText = "update listSet set 流水号=0,流水号日期='" + dt1 + "' where 单据类型='POS端'";
                        SqlCmd.ExecuteNonQuery();
                        maxid.Append(fn._取得流水号((int)dt.Rows[0]["流水号格式"], 0).Trim());
                    }
                    else
                    {
                        maxid.Append(fn._取得流水号((int)dt.Rows[0]["流水号格式"], (int)dt.Rows[0]["流水号"]).Trim());
                    }
                    //得到单据id
                }
                else
                {
                    // With no POS row in listSet, nothing is written and only the alert is
                    // returned.
                    returnStr += "alert('生成单据编号失败!')";
                    return returnStr;
                }
                //传入的消息：总金额θ折扣θ仓库θ会员θ销售员θ银行IDθ现金IDθ银行支付数θ现金支付数θpos机IDθ立即审核Φ商品IDθ换算比率θ条形码θ商品名称θ单位名称θ规格θ单价θ数量τ商品IDθ...
                str = str.Replace("&nbsp;", "");
                string[] strArr = str.Split('Φ');
                // Any shape other than one Φ with an 11-field header skips every write and returns
                // an empty script.
                if (strArr.Length == 2)
                {
                    string[] infoArr = strArr[0].Split('θ');
                    if (infoArr.Length == 11)
                    {
                        string insertstr = "insert into pos (单号,销售员,销售金额,折扣,出货仓库,会员,状态,银行ID,现金ID,银行支付数,现金支付数,pos机ID) values ('{0}',{1},{2},{3},{4},{5},0,{6},{7},{8},{9},{10})";
                        // Header fields map as 0 amount, 1 discount, 2 depot, 3 member, 4 seller,
                        // 5 bank id, 6 cash id, 7 bank paid, 8 cash paid, 9 terminal id; field 10
                        // is not used, and 状态 is always 0. A value that is neither a number nor
                        // "null" becomes empty, so the statement fails and the catch returns the
                        // failure script.
                        insertstr = string.Format(insertstr, maxid, sqlNumber(infoArr[4]), sqlNumber(infoArr[0]), sqlNumber(infoArr[1]), sqlNumber(infoArr[2]), sqlNumber(infoArr[3]), sqlNumber(infoArr[5]), sqlNumber(infoArr[6]), sqlNumber(infoArr[7]), sqlNumber(infoArr[8]), sqlNumber(infoArr[9]));//写pos表一条记录
                        SqlCmd.CommandText = insertstr;
                        int re = SqlCmd.ExecuteNonQuery();
                        if (re > 0)
                        {
                            string[] detailStr = strArr[1].Split('τ');
                            if (detailStr.Length > 0)
                            {
                                foreach (string d in detailStr)
                                {
                                    // Lines are split on τ and fields on θ. A line with fewer than
                                    // 8 fields throws, which rolls back the whole sale through the
                                    // catch.
                                    string[] deta = d.Split('θ');
                                    string insertstr2 = "insert into posDetail (商品ID,换算比率,条形码,商品名称,单位名称,规格,单价,数量,单号) values ({0},{1},'{2}','{3}','{4}','{5}',{6},{7},'{8}')";
                                    insertstr2 = string.Format(insertstr2, sqlNumber(deta[0]), sqlNumber(deta[1]), sqlText(deta[2]), sqlText(deta[3]), sqlText(deta[4]), sqlText(deta[5]), sqlNumber(deta[6]), sqlNumber(deta[7]), maxid);
                                    SqlCmd.CommandText = insertstr2;
                                    SqlCmd.ExecuteNonQuery();//一条明细写不进去就整单回滚
                                }

                                //增加日志
                                dt.Clear();
                                // The seller's account name is read for the log; an unknown seller
                                // id leaves Username unset.
                                dt = conn.ExDataTable("select 账号 from users where id='" + sqlText(infoArr[4]) + "'");
                                LoginUser l = new LoginUser();
                                l.IP = fn.GetClientIP();
                                if (dt.Rows.Count > 0)
                                {
                                    l.Username = dt.Rows[0][0].ToString();
                                }
                                // The counter moves forward only after every line is written,
                                // right before commit.
                                SqlCmd.CommandText = "update listSet set 流水号=流水号+1 where 单据类型='POS端'";
                                SqlCmd.ExecuteNonQuery();
                                tran.Commit();
                                // The success log is written only after commit.
                                conn.WriteLog(l, "POS端销售成功,单号：" + maxid);
                                //把模态框关闭了，然后提示成功
                                returnStr += "hideAccounts();";
                                returnStr += "$('#successMsg').html('交易成功!');";
                                returnStr += "$('#doneMsgBox').show();";
                                returnStr += "$('#doneButton').focus();";
                                string[] login = (string[])Session["pos"];
                                // Immediate approval is checked against posm with the session's
                                // terminal credentials, not with the 立即审核 field sent by the
                                // browser.
                                if (conn.ExDataTable("select id from posm where 编码=@code and 密码=@pwd and 立即审核=1", new SqlParameter("@code", login[0]), new SqlParameter("@pwd", login[1])).Rows.Count > 0)//这台终端设置了立即审核
                                {
                                    dt.Clear();
                                    dt = conn.ExDataTable("select top 1 id from pos where 单号='" + maxid + "'");
                                    string posID = "";
                                    if (dt.Rows.Count > 0)
                                    {
                                        posID = dt.Rows[0]["id"].ToString();
                                        // Marks this sale id in the session, and the returned
                                        // script requests pos1.aspx with type=shenhe for the same
                                        // id.
                                        Session["posShenhe"] = posID;//这台POS机刚付款的单子可以自动审核
                                        returnStr += "$.ajax({";
                                        returnStr += "type: 'GET',";
                                        // posID is joined outside the quotes, so the script adds
                                        // it to the URL as a number.
                                        returnStr += "url: 'pos1.aspx?type=shenhe&auto=auto&id='+" + posID + ",";
                                        returnStr += "cache: false,";
                                        returnStr += "dataType: 'script'";
                                        returnStr += "});";
                                    }
                                }
                                return returnStr;
                            }
                        }
                        else
                        {
                            //增加日志
                            dt.Clear();
                            // Reached when the header insert affected no rows. Only the failure is
                            // logged, and nothing is committed.
                            dt = conn.ExDataTable("select 账号 from users where id='" + sqlText(infoArr[4]) + "'");
                            LoginUser l = new LoginUser();
                            l.IP = fn.GetClientIP();
                            if (dt.Rows.Count > 0)
                            {
                                l.Username = dt.Rows[0][0].ToString();
                            }
                            conn.WriteLog(l, "POS端销售失败!");

                            //提交pos表失败
                            //把模态框关闭了，然后提示失败
                            returnStr += "hideAccounts();";
                            returnStr += "$('#successMsg').html('交易失败!');";
                            returnStr += "$('#doneMsgBox').show();";
                            returnStr += "$('#doneButton').focus();";
                            return returnStr;
                        }
                    }
                }
                return "";
            }
            catch (Exception)
            {
                // Every exception, including bad numbers, short lines and database errors, gives
                // the same failure script.
                return "hideAccounts();$('#successMsg').html('交易失败!');$('#doneMsgBox').show();$('#doneButton').focus();";
            }
            finally
            {
                SqlConn.Close();//没有提交的事务在这里回滚
            }
        }
        /// <summary>
        /// 商品的文字放进HTML,再放进回复脚本的字符串里
        /// </summary>
        private static string html(string value)
        {
            // Text is HTML-encoded first and then escaped for a JavaScript string. It can then sit
            // inside the single-quoted string of the returned script and still be read as HTML
            // text once inserted.
            return HttpUtility.JavaScriptStringEncode(HttpUtility.HtmlEncode(value));
        }
        private static string sqlText(string value)
        {
            // A null value becomes "", and quotes are doubled for use inside a SQL literal.
            return value == null ? "" : value.Replace("'", "''");
        }
        private static string sqlNumber(string value)
        {
            decimal number;
            // Accepts invariant-culture numbers such as "12.5", "-3" or "1e2", or the word null in
            // any case, and returns them unchanged. Anything else, including "1,000" or null,
            // gives "".
            if (value != null && (decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number) || value.Trim().ToLower() == "null"))
            {
                return value;
            }
            return "";
        }
	}
}
