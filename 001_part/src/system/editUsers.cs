/*
 * Edits one row of users chosen by the id query string. On the first GET it checks login and the
 * 员工管理-修改 permission, fills the power-group and department lists, and loads the row into the form.
 * Button1 re-validates the input and writes every field back in one update; Button3 resets the
 * stored password. The id is kept in ViewState so both buttons act on the same row after postback.
 * Both handlers re-check login and permission, because they run even when Page_Load returned
 * early. Every outcome is reported through a registered client script.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace 进销存高级版.system
{
    public class editUsers : System.Web.UI.Page
    {
        /// <summary>
        /// Controls declared for the page markup. The l_ labels also feed messages, as l_user does
        /// in the empty-account alert.
        /// </summary>
        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected Label l_user;
        protected HtmlInputText tb_name;
        protected Label l_PY;
        protected TextBox tb_py;
        protected Label l_code;
        protected TextBox tb_code;
        protected Label l_pass;
        protected TextBox tb_pass;
        protected Label l_birthday;
        protected TextBox tb_birthday;
        protected Label l_sex;
        protected DropDownList dr_sex;
        protected Label l_mobile;
        protected TextBox tb_mobile;
        protected Label l_telephone;
        protected TextBox tb_telephone;
        protected Label l_department;
        protected DropDownList dr_department;
        protected Label l_Email;
        protected TextBox tb_email;
        protected Label l_QQ;
        protected TextBox tb_QQ;
        protected Label l_MSN;
        protected TextBox tb_MSN;
        protected Label l_address;
        protected TextBox tb_address;
        protected Label l_remarks;
        protected TextBox tb_remarks;
        protected Label l_canLogin;
        protected DropDownList dr_canLogin;
        protected Label l_powerGroup;
        protected DropDownList dr_power;
        protected Label l_money;
        protected TextBox tb_money;
        protected TextBox dog;
        protected Label l_k1;
        protected TextBox tb_k1;
        protected Label l_k2;
        protected TextBox tb_k2;
        protected Label l_k3;
        protected TextBox tb_k3;
        protected Label l_k4;
        protected TextBox tb_k4;
        protected Button Button1;
        protected Button Button3;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Caching is turned off so that returning to the page reloads the current data.
            Context.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            //权限判断
            bool hasPower = 进销存高级版.power.get(((LoginUser)Session["login"]).UserID, "员工管理-修改");
            if (!hasPower)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower2("您没有这个权限!"), true);
                return;
            }
            // A missing or blank id leaves the form empty. A non-integer id is blanked, so the
            // button handlers stop at their empty-id checks.
            ViewState["id"] = Request.QueryString["id"];
            if (ViewState["id"] == null)
            {
                return;
            }
            if (ViewState["id"].ToString() == "")
            {
                return;
            }
            int userId;
            if (!int.TryParse(ViewState["id"].ToString(), out userId))
            {
                ViewState["id"] = "";
                return;
            }
            if (!IsPostBack)
            {
                // The lists are filled before the row is read because the SelectedValue
                // assignments below choose from these items.
                System.Data.DataTable dt = conn.ExDataTable("select * from UserPowerGroup");
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    dr_power.Items.Add(new ListItem(dr["groupName"].ToString(), dr["id"].ToString()));
                }

                dt.Clear();
                dt = conn.ExDataTable("select 全称,ID from department");
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    dr_department.Items.Add(new ListItem(dr["全称"].ToString(), dr["id"].ToString()));
                }
                dt.Clear();
                // At this point id is known to parse as an integer. Each column of the matched row
                // fills its control, and tb_pass holds 证件号码.
                dt = conn.ExDataTable("select * from users where id=" + ViewState["id"]);
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    tb_name.Value = dr["账号"].ToString();
                    tb_py.Text = dr["拼音码"].ToString();
                    tb_code.Text = dr["编码"].ToString();
                    tb_pass.Text = dr["证件号码"].ToString();
                    // A database null turns into an empty string, so the DateTime cast runs only
                    // when a birth date is stored; it is shown as yyyy-MM-dd.
                    if (dr["出生日期"].ToString() != "")
                    {
                        tb_birthday.Text = ((DateTime)dr["出生日期"]).ToString("yyyy-MM-dd");
                    }
                    dr_sex.SelectedValue = dr["性别"].ToString();
                    tb_mobile.Text = dr["移动电话"].ToString();
                    tb_telephone.Text = dr["固定电话"].ToString();
                    dr_department.SelectedValue = dr["所属部门"].ToString();
                    tb_address.Text = dr["联系地址"].ToString();
                    tb_remarks.Text = dr["备注"].ToString();
                    dr_canLogin.SelectedValue = dr["允许登录"].ToString();
                    dr_power.SelectedValue = dr["权限组"].ToString();                    
                    tb_k1.Text = dr["扩展1"].ToString();
                    tb_k2.Text = dr["扩展2"].ToString();
                    tb_k3.Text = dr["扩展3"].ToString();
                    tb_k4.Text = dr["扩展4"].ToString();
                    tb_money.Text = dr["基本工资"].ToString();

                    tb_email.Text = dr["Email"].ToString();
                    tb_QQ.Text = dr["QQ"].ToString();
                    tb_MSN.Text = dr["MSN"].ToString();
                    dog.Text = dr["加密狗"].ToString();
                }

            }
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside its quoted SQL literal; null becomes an
        /// empty string.
        /// </summary>
        private static string sqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            // Postback events fire after Page_Load even when it returned early, so login and
            // permission are checked again here.
            if (Session["login"] == null || !power.get(((LoginUser)Session["login"]).UserID, "员工管理-修改")) return;
            if (tb_name.Value == "")
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.show(l_user.Text + "不能为空!"), true);
                return;
            }
            // An account name counts as a duplicate only when another id holds it, so saving
            // without renaming passes this check.
            int count = (int)conn.ExecuteScalarSQL("select count(*) from users where 账号='" + sqlText(tb_name.Value) + "' and id<>"+ViewState["id"]);

            if (count > 0)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.show("已经存在这个账号!"), true);
                return;
            }
            // A blank 加密狗 is not checked, so any number of users may have none. A non-blank value
            // must not already belong to another user.
            if (dog.Text != "")
            {
                count = (int)conn.ExecuteScalarSQL("select count(*) from users where 加密狗='" + sqlText(dog.Text) + "' and id<>" + ViewState["id"]);
                if (count > 0)
                {
                    ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.show("这个加密狗已经使用!"), true);
                    return;
                }
            }
            
            if (ViewState["id"] == null)
            {
                return;
            }
            if (ViewState["id"].ToString() == "")
            {
                return;
            }
            decimal money;
            // The salary is parsed with the current culture but written with the invariant one, so
            // the SQL always gets a dot separator, as in 3500.5. Text that does not parse stops
            // the save with the failure message.
            if (!decimal.TryParse(tb_money.Text, out money))
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.show("修改失败!"), true);
                return;
            }
            int res = 0;
            string sql = ""; 

            // Text fields are quoted and passed through sqlText. The dropdown values, the salary
            // and the id go in unquoted as numbers. A blank birthday is written as '' into 出生日期.
            sql = string.Format("update users set 账号='{0}',拼音码='{1}',编码='{2}',权限组={3},所属部门={4},出生日期='{5}',性别='{6}',证件号码='{7}',移动电话='{8}',固定电话='{9}',联系地址='{10}',备注='{11}',允许登录={12},扩展1='{13}',扩展2='{14}',扩展3='{15}',扩展4='{16}',基本工资={17},Email='{18}',QQ='{19}',MSN='{20}',加密狗='{21}' where id={22}"
            , sqlText(tb_name.Value), sqlText(tb_py.Text), sqlText(tb_code.Text), dr_power.SelectedValue, dr_department.SelectedValue, sqlText(tb_birthday.Text), sqlText(dr_sex.SelectedValue), sqlText(tb_pass.Text), sqlText(tb_mobile.Text), sqlText(tb_telephone.Text), sqlText(tb_address.Text), sqlText(tb_remarks.Text), dr_canLogin.SelectedValue, sqlText(tb_k1.Text), sqlText(tb_k2.Text), sqlText(tb_k3.Text), sqlText(tb_k4.Text), money.ToString(System.Globalization.CultureInfo.InvariantCulture),sqlText(tb_email.Text),sqlText(tb_QQ.Text),sqlText(tb_MSN.Text),sqlText(dog.Text),ViewState["id"]);
            res = conn.ExecuteSQL(sql); 
            string str = "";

            // Success means at least one row changed. In that case the surrounding frames are
            // refreshed and the change is logged under the logged-in user.
            if (res > 0)
            {
                str = msgbox.show("修改成功!");
                str += js.frames_refresh();
                conn.WriteLog((LoginUser)Session["login"], "修改员工:" + tb_name.Value + " 成功");
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", str, true);
            }
            else
            {
                str = msgbox.show("修改失败!");
                conn.WriteLog((LoginUser)Session["login"], "修改员工:" + tb_name.Value + " 失败");
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", str, true);
            }

        }

        protected void Button3_Click(object sender, EventArgs e)
        {
            if (Session["login"] == null || !power.get(((LoginUser)Session["login"]).UserID, "员工管理-修改")) return;
            if (ViewState["id"] == null)
            {
                return;
            }
            if (ViewState["id"].ToString() == "")
            {
                return;
            }
            // Sets 密码 for the row back to a fixed default value. The log names the account from
            // tb_name, which holds whatever the form last showed.
            int res = conn.ExecuteSQL("update users set 密码='123456' where id=" + ViewState["id"]);
            string str = "";

            if (res > 0)
            {
                str = msgbox.show("重置密码成功!");
                str += js.frames_refresh();
                conn.WriteLog((LoginUser)Session["login"], "重置员工:" + tb_name.Value + " 密码成功");
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", str, true);
            }
            else
            {
                str = msgbox.show("重置密码失败!");
                conn.WriteLog((LoginUser)Session["login"], "重置员工:" + tb_name.Value + " 密码失败");
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", str, true);
            }

        }
        
    }
}
