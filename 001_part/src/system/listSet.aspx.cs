/*
 * Edits the numbering settings of each document type stored in listSet. Ajax calls are chosen by
 * the type query value and carry their data in Str, behind login and the 单据设置-修改 permission.
 * getDetail returns script that fills the form and then calls the client example function. example
 * builds a preview number from θ-separated parts, save writes the parts back, and Zero and allZero
 * reset 流水号 to 0 for one type or for all. On a normal first load, the dropdown lists every 单据类型.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using System.Data.SqlClient;
namespace 进销存高级版.system
{
    public partial class listSet : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            this.Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            //***判断是否登录
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            //***判断是否有权限
            if (!(power.get(((LoginUser)Session["login"]).UserID, "单据设置-修改")))
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower2("您没有这个权限!"), true);
                return;
            }
            //****接收ajax
            string method = Request.QueryString["type"];
            // Str is HTML-decoded before any handler sees it.
            string str = Server.HtmlDecode(Request.QueryString["Str"]);
            if (method == "getDetail")
            {
                Response.Write(getDetail(str));
                Response.End();
            }
            else if (method == "example")
            {
                Response.Write(example(str));
                Response.End();
            }
            else if (method == "save")
            {
                Response.Write(save(str));
                Response.End();
            }
            else if (method == "Zero")
            {
                Response.Write(Zero(str));
                Response.End();
            }
            else if (method == "allZero")
            {
                Response.Write(allZero());
                Response.End();
            }
            //*****首次加载页面*********************
            if (!IsPostBack)
            {
                //单据类型
                DataTable dt1 = conn.ExDataTable("select 单据类型 from listSet");
                string str1 = "";
                foreach (DataRow dr in dt1.Rows)
                {
                    str1 = dr["单据类型"].ToString();
                    dr_type.Items.Add(new ListItem(str1, str1));
                }
            }
        }
        /// <summary>
        /// 修改
        /// </summary>
        private string save(string str)
        {
            // The expected layout is [0] 单据类型, [1] 单据标识, [2] 分隔符1, [3] 日期格式, [4] 分隔符2 and [5]
            // 流水号格式. Fewer than six parts throws an IndexOutOfRangeException, and a non-numeric
            // [5] is stored as 0.
            string[] arr1 = str.Split('θ');
            string SQL = "update listSet set 单据标识='{0}',分隔符1='{1}',日期格式='{2}',分隔符2='{3}',流水号格式={4} where 单据类型='{5}'";
            int num;
            int.TryParse(arr1[5], out num);
            SQL = string.Format(SQL, arr1[1].Replace("'", "''"), arr1[2].Replace("'", "''"), arr1[3].Replace("'", "''"), arr1[4].Replace("'", "''"), num, arr1[0].Replace("'", "''"));
            int count = conn.ExecuteSQL(SQL);
            string msg = "";
            if (count > 0)
            {
                msg += msgbox.show("修改成功!");
                conn.WriteLog((LoginUser)Session["login"], "修改单据类型:" + arr1[0] + " 成功!");
                return msg;
            }
            else
            {
                msg += msgbox.show("修改失败!");
                conn.WriteLog((LoginUser)Session["login"], "修改单据类型:" + arr1[0] + " 失败!");
                return msg;
            }
        }
        /// <summary>
        /// 清零
        /// </summary>
        private string Zero(string str)
        {
            // A null Str becomes empty. A type that matches no row updates nothing and returns the
            // failure message.
            string SQL = "update listSet set 流水号=0 where 单据类型='" + (str ?? "").Replace("'", "''") + "'";
            int count = conn.ExecuteSQL(SQL);
            string msg = "";
            if (count > 0)
            {
                msg += msgbox.show("清零成功!");              
                conn.WriteLog((LoginUser)Session["login"], "将单据:" + str + " 清零成功!");
                return msg;
            }
            else
            {
                msg += msgbox.show("清零失败!");
                conn.WriteLog((LoginUser)Session["login"], "将单据:" + str + " 清零失败!");
                return msg;
            }
        }
        /// <summary>
        /// 全部清零
        /// </summary>
        private string allZero()
        {
            // This resets every type. count is the number of rows changed, so an empty listSet
            // table reports failure.
            string SQL = "update listSet set 流水号=0";
            int count = conn.ExecuteSQL(SQL);
            string msg = "";
            if (count > 0)
            {
                msg += msgbox.show("清零成功!");
                conn.WriteLog((LoginUser)Session["login"], "将所有单据清零成功!");
                return msg;
            }
            else
            {
                msg += msgbox.show("清零失败!");
                conn.WriteLog((LoginUser)Session["login"], "将所有单据清零失败!");
                return msg;
            }
        }
        /// <summary>
        /// 详情
        /// </summary>
        private string getDetail(string str)
        {
            DataTable dt = conn.ExDataTable("select * from listSet where 单据类型='" + (str ?? "").Replace("'", "''") + "'");
            if (dt.Rows.Count > 0)
            {
                string js = "";
                // Each stored value is escaped with JavaScriptStringEncode, because it is placed
                // inside a single-quoted script literal.
                js += "$('#tb_bs').val('" + HttpUtility.JavaScriptStringEncode(dt.Rows[0]["单据标识"].ToString()) + "');";
                js += "$('#dr_separate1').val('" + HttpUtility.JavaScriptStringEncode(dt.Rows[0]["分隔符1"].ToString()) + "');";
                js += "$('#dr_separate2').val('" + HttpUtility.JavaScriptStringEncode(dt.Rows[0]["分隔符2"].ToString()) + "');";
                js += "$('#dr_date').val('" + HttpUtility.JavaScriptStringEncode(dt.Rows[0]["日期格式"].ToString()) + "');";
                js += "$('#dr_num').val('" + HttpUtility.JavaScriptStringEncode(dt.Rows[0]["流水号格式"].ToString()) + "');";
                js += "$('#dr_zero').val('" + HttpUtility.JavaScriptStringEncode(dt.Rows[0]["流水号清零方式"].ToString()) + "');";
                js += "example();";
                return js;
            }
            return "";
        }
        /// <summary>
        /// 示例
        /// </summary>
        private string example(string str)
        {
            // The parts differ from save: [0] identifier, [1] first separator, [2] date format,
            // [3] second separator, [4] digit count. For example, "PO", "-", "yyyyMMdd", "-", "4"
            // previews as PO-, then today's date, then -0001.
            string[] arr = str.Split('θ');
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < arr.Length; i++)
            {
                if (i == 2)
                {
                    if (arr[i] != "")
                    {
                        builder.Append(DateTime.Now.ToString(arr[i]));
                    }
                }
                else if (i == 4)
                {
                    string str2 = "";
                    // A count of n gives n-1 zeros followed by "1". A count of 0 or 1 gives just
                    // "1", and a non-numeric count throws.
                    for (int j = 1; j < Convert.ToInt32(arr[i]); j++)
                    {
                        str2 += "0";
                    }
                    str2 += "1";
                    builder.Append(str2);
                }
                else
                {
                    builder.Append(arr[i]);
                }
            }
            // The text is HTML-encoded for .html() and then JavaScript-encoded for the quoted
            // literal, in that order.
            string js = "$('.exampleLabel').html('" + HttpUtility.JavaScriptStringEncode(HttpUtility.HtmlEncode(builder.ToString())) + "');";
            return js;
        }
    }
}
