/*
 * Edits one existing POS terminal record in the posm table. On the first request, Page_Load checks
 * the session and the "POS端管理-查询" permission, fills the dropdowns through LoadDefault, and then
 * loads the row named by the query-string id into the form. The record id and its stored password
 * are kept in ViewState so that later postbacks know which row they belong to. Button1_Click reads
 * the form, rejects a code already used by another terminal, and writes one UPDATE. It then logs
 * the result and reports it to the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Text;

namespace 进销存高级版.POS
{
    public partial class editPos : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            if (!power.get(((LoginUser)Session["login"]).UserID, "POS端管理-查询"))
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower2("您没有这个权限!"), true);
                return;
            }
            if (!IsPostBack)
            {
                // LoadDefault must run before the SelectedValue assignments below, because those
                // only match once the list items exist.
                LoadDefault();

                string id = Request.QueryString["id"];
                int posId;
                // A missing or non-numeric id queries id 0. If no row comes back, ViewState["id"]
                // stays unset, and a later save shows the timeout message instead of updating
                // anything.
                DataTable dt = conn.ExDataTable("select * from posm where id=" + (int.TryParse(id, out posId) ? posId : 0));
                if (dt.Rows.Count > 0)
                {
                    ViewState["id"] = posId.ToString();
                    // The stored password stays on the server so that a save with the password box
                    // left blank can write the old value back.
                    ViewState["pwd"] = dt.Rows[0]["密码"].ToString();
                    posName.Text = dt.Rows[0]["POS机名称"].ToString();
                    code.Text = dt.Rows[0]["编码"].ToString();
                    py.Text = dt.Rows[0]["拼音码"].ToString();
                    dr_depot.SelectedValue = dt.Rows[0]["出货仓库"].ToString();
                    dr_cash.SelectedValue = dt.Rows[0]["现金支付方式"].ToString();
                    dr_bank.SelectedValue = dt.Rows[0]["银行卡支付方式"].ToString();
                    dr_users.SelectedValue = dt.Rows[0]["默认业务员"].ToString();
                    dr_print.SelectedValue = dt.Rows[0]["打印方式"].ToString();
                    // This cast expects 立即审核 to hold a non-null boolean.
                    cb_shenhe.Checked = (bool)dt.Rows[0]["立即审核"];
                    remarks.Text = dt.Rows[0]["备注"].ToString();
                }
            }
        }

        private void LoadDefault()
        {
            string wherestr = string.Empty;
            // The first column of the config row, 仓库权限, decides whether the depot list is limited
            // to the depots this user manages.
            DataTable dt = conn.ExDataTable("select 仓库权限 from config");
            if (dt.Rows.Count > 0)
            {
                bool usePower = (bool)dt.Rows[0][0];
                if (usePower)
                {
                    dt.Clear();
                    // This query collects every depot assigned to the logged-in user in
                    // depotManager.
                    dt = conn.ExDataTable("select b.仓库 from users a left join depotManager b on a.ID = b.管理员 where 管理员=" + ((LoginUser)Session["login"]).UserID);
                    if (dt.Rows.Count > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (DataRow r in dt.Rows)
                        {
                            sb.Append(r["仓库"] + ",");
                        }

                        // This drops the trailing comma, so depots 3 and 7 give "3,7," then "3,7",
                        // and the filter becomes " and id in (3,7) ".
                        sb.Remove(sb.Length - 1, 1);

                        // A user with no depotManager rows leaves wherestr empty, so every depot
                        // is listed.
                        wherestr += " and id in (" + sb + ") ";
                    }
                }
            }
            dt.Clear();

            // The "1=1" lets wherestr start with "and" whether it is empty or not.
            dt = conn.ExDataTable("select id,全称 from depot where 1=1 " + wherestr);
            if (dt.Rows.Count == 0)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.show("请先添加仓库！"), true);
            }
            else
            {
                foreach (DataRow r in dt.Rows)
                {
                    dr_depot.Items.Add(new ListItem(r["全称"].ToString(), r["id"].ToString()));
                }
            }
            dt.Clear();

            dt = conn.ExDataTable("select id,账号 from users");
            foreach (DataRow r in dt.Rows)
            {
                dr_users.Items.Add(new ListItem(r["账号"].ToString(), r["id"].ToString()));
            }
            dt.Clear();

            // The same bank rows fill both the cash list and the bank-card payment list, so each
            // list offers the same ids.
            dt = conn.ExDataTable("select id,全称 from bank");
            if (dt.Rows.Count == 0)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.show("请先添加银行！"), true);
            }
            else
            {
                foreach (DataRow r in dt.Rows)
                {
                    dr_cash.Items.Add(new ListItem(r["全称"].ToString(), r["id"].ToString()));
                    dr_bank.Items.Add(new ListItem(r["全称"].ToString(), r["id"].ToString()));
                }
            }
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            // The early return in Page_Load does not stop this click event from firing, so login
            // and permission are checked again here.
            if (Session["login"] == null || !power.get(((LoginUser)Session["login"]).UserID, "POS端管理-查询")) return;
            string posname = posName.Text;
            string _code = code.Text;
            string _pwd = pwd.Text;
            string _py = py.Text;
            string depotid = dr_depot.SelectedValue;
            string cashid = dr_cash.SelectedValue;
            string bankid = dr_bank.SelectedValue;
            string usersId = dr_users.SelectedValue;
            string printtype = dr_print.SelectedValue;
            string shenhe = cb_shenhe.Checked ? "1" : "0";
            string rem = remarks.Text;

            if (ViewState["id"] == null)
            {
                string js1 = msgbox.show("操作超时!请关闭重新开启");
                ClientScript.RegisterStartupScript(this.GetType(), "time", js1, true);
                return;
            } 
            
            // The check counts other rows with the same code. "id<>" excludes this record, so
            // saving with an unchanged code passes.
            int have = (int)conn.ExecuteScalarSQL("select count(*) from posm where 编码='" + _code.Replace("'", "''") + "' and id<>" + ViewState["id"]);
            if (have > 0)
            {
                string js1 = msgbox.show("已经存在这个编码!");
                js1 += "$('#code').focus().select();";
                ClientScript.RegisterStartupScript(this.GetType(), "have", js1, true);
                return;
            }

            string sql = "update posm set POS机名称='{0}',编码='{1}',密码='{2}',拼音码='{3}',出货仓库={4},现金支付方式={5},银行卡支付方式={6},默认业务员={7},打印方式={8},立即审核={9},备注='{10}' where id={11}";
            // Each dropdown must hold a selection, because an empty SelectedValue makes long.Parse
            // throw. A blank password box writes back the password saved in ViewState.
            sql = string.Format(sql, new object[12] { posname.Replace("'", "''"), _code.Replace("'", "''"), (_pwd == "" ? ViewState["pwd"].ToString() : _pwd).Replace("'", "''"), _py.Replace("'", "''"), long.Parse(depotid), long.Parse(cashid), long.Parse(bankid), long.Parse(usersId), long.Parse(printtype), shenhe, rem.Replace("'", "''"), ViewState["id"] });
            int i = conn.ExecuteSQL(sql);
            // i is the number of rows the UPDATE affected, so 0 means the id no longer matched any
            // row.
            if (i > 0)
            {
                string js1 = msgbox.show("修改成功!");
                js1 += js.frames_refresh();
                conn.WriteLog((LoginUser)Session["login"], "修改POS端:" + posname + " 成功");
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", js1, true);
            }
            else
            {
                string js2 = msgbox.show("修改失败!");
                conn.WriteLog((LoginUser)Session["login"], "修改POS端:" + posname + " 失败");
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", js2, true);
            }
        }
    }
}
