/*
 * Serves an edit form for one supplier record, selected by the integer id in the query string, to
 * a logged-in user who holds the edit permission. A normal first request fills the option lists
 * with loadDr and then fills the controls from that row. A request with type=edit reads one
 * 'θ'-separated string from the posted form, builds an update for the same id and answers with a
 * script message instead of the page.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace 进销存高级版.Base
{
    public partial class editSupplier : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Turns off caching so every load reads the row again rather than showing a stored
            // copy.
            Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);

            // Without a login session, only the alert script is added and the rest of the page
            // logic is skipped.
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }

            bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "来往单位管理-修改");
            if (!hasPower)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower2("您没有这个权限!"), true);
                return;
            }

            // The id comes from the query string on every request, including postbacks, so a post
            // needs the id in its URL.
            ViewState["id"] = Request.QueryString["id"];

            string type = Request.QueryString["type"];
            string editStr = Request.Form["editStr"];

            int id;
            // A missing or non-numeric id stops all further work, so only a parsed integer ever
            // reaches the SQL on either path.
            if (ViewState["id"] == null || !int.TryParse(ViewState["id"].ToString(), out id))
            {
                return;
            }

            if (type == "edit")
            {
                // A post without the separator writes nothing, and the normal page is returned.
                if (editStr != null && editStr.IndexOf('θ') != -1)
                {
                    string[] toEdit = editStr.Split('θ');
                    string sql = "update supplier set 全称='{0}',拼音码='{1}',编码='{2}',类别={3},银行账号='{4}',联系人='{5}',移动电话='{6}',固定电话='{7}',传真='{8}',电子邮件='{9}',邮政编码='{10}',地址='{11}',税号='{12}',备注='{13}',预设售价='{14}',预设折扣='{15}',期初应收款={16},期初应付款={17},应收信用额度={18},应付信用额度={19},累计应收款={20},累计应付款={21},默认收款期限={22},默认付款期限={23},扩展1='{24}',扩展2='{25}',扩展3='{26}',扩展4='{27}' where id={28}";
                    object[] values = new object[29];
                    bool valid = true;
                    // Fields 0–27 map to the format placeholders in order; field 28 is left for
                    // the id.
                    for (int n = 0; n < 28; n++)
                    {
                        // Index 3 and indexes 16–23 go into the SQL unquoted, so they are parsed
                        // as numbers. The rest are quoted text.
                        if (n == 3 || (n >= 16 && n <= 23))
                        {
                            decimal number;
                            // With NumberStyles.Number and the invariant culture, "1,234.5" parses
                            // to 1234.5 and is written back as "1234.5". This keeps the decimal
                            // point as a dot whatever the server culture is.
                            if (!decimal.TryParse(toEdit[n], NumberStyles.Number, CultureInfo.InvariantCulture, out number))
                            {
                                valid = false;
                            }
                            // When parsing fails, number holds 0, but valid is already false, so
                            // the update never runs.
                            values[n] = number.ToString(CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            // Doubling single quotes keeps a value like O'Neil inside its quoted
                            // literal.
                            values[n] = toEdit[n].Replace("'", "''");
                        }
                    }
                    values[28] = id;
                    string editsql = string.Format(sql, values);
                    // A parse failure skips the database call and gives count 0, which is reported
                    // as a failure.
                    int count = valid ? conn.ExecuteSQL(editsql) : 0;
                    if (count > 0)
                    {
                        string msg = msgbox.show("修改成功!");
                        msg += js.frames_refresh();
                        conn.WriteLog((LoginUser)Session["login"], "修改来往单位:" + toEdit[0] + " 成功");
                        Response.Write(msg);
                        // Ending the response stops the normal page from being rendered after the
                        // script message.
                        Response.End();
                    }
                    else
                    {
                        string msg = msgbox.show("修改失败!");
                        conn.WriteLog((LoginUser)Session["login"], "修改来往单位:" + toEdit[0] + " 失败");
                        Response.Write(msg);
                        Response.End();
                    }
                }
            }
            else
            {
                // Controls are filled only on the first load, so a postback keeps what the user
                // typed.
                if (!IsPostBack)
                {
                    // The lists must be filled before the SelectedValue assignments below, because
                    // each stored value has to match an item already added.
                    loadDr();
                    DataTable dt = conn.ExDataTable("select * from supplier where id = " + id);
                    // If no row matches, the controls stay empty. If more than one row matches,
                    // the last row wins.
                    foreach (DataRow row in dt.Rows)
                    {
                        tb_name.Text = row["全称"].ToString();
                        tb_py.Text = row["拼音码"].ToString();
                        tb_code.Text = row["编码"].ToString();
                        tb_bank.Text = row["银行账号"].ToString();
                        tb_contact.Text = row["联系人"].ToString();
                        tb_mobile.Text = row["移动电话"].ToString();
                        tb_telephone.Text = row["固定电话"].ToString();
                        tb_fax.Text = row["传真"].ToString();
                        tb_email.Text = row["电子邮件"].ToString();
                        tb_postalcode.Text = row["邮政编码"].ToString();
                        tb_address.Text = row["地址"].ToString();
                        tb_duty.Text = row["税号"].ToString();
                        tb_remarks.Text = row["备注"].ToString();
                        tb_qcysk.Text = row["期初应收款"].ToString();
                        tb_qcyfk.Text = row["期初应付款"].ToString();
                        tb_ysxyed.Text = row["应收信用额度"].ToString();
                        tb_yfxyed.Text = row["应付信用额度"].ToString();
                        tb_ljysk.Text = row["累计应收款"].ToString();
                        tb_ljyfk.Text = row["累计应付款"].ToString();
                        tb_skqx.Text = row["默认收款期限"].ToString();
                        tb_fkqx.Text = row["默认付款期限"].ToString();
                        tb_k1.Text = row["扩展1"].ToString();
                        tb_k2.Text = row["扩展2"].ToString();
                        tb_k3.Text = row["扩展3"].ToString();
                        tb_k4.Text = row["扩展4"].ToString();
                        dr_class.SelectedValue = row["类别"].ToString();
                        dr_price.SelectedValue = row["预设售价"].ToString();
                        dr_discount.SelectedValue = row["预设折扣"].ToString();
                    }
                }
            }
        }
        /// <summary>
        /// Price and discount items use the same string for text and value, so a stored value such
        /// as "预设售价2" selects the item with that label.
        /// </summary>
        void loadDr()
        {
            DataTable dt = conn.ExDataTable("select id,全称 from supplierclass");
            foreach (DataRow row in dt.Rows)
            {
                dr_class.Items.Add(new ListItem(row["全称"].ToString(), row["id"].ToString()));
            }
            dr_price.Items.Add(new ListItem("不使用", "不使用"));
            dr_discount.Items.Add(new ListItem("不使用", "不使用"));
            for (int i = 1; i <= 4; i++)
            {
                dr_price.Items.Add(new ListItem("预设售价" + i, "预设售价" + i));
                dr_discount.Items.Add(new ListItem("预设折扣" + i, "预设折扣" + i));
            }
            dr_price.Items.Add(new ListItem("零售价", "零售价"));
            dr_price.Items.Add(new ListItem("最近售价", "最近售价"));
        }
    }
}
