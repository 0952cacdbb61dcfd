/*
 * Edits one warehouse category. Page_Load checks login and "仓库类别管理-修改" and keeps the query id in
 * ViewState only when it is an integer. On the first GET it fills the name, pinyin and code boxes
 * and a parent list of the other categories. add_Click updates the existing row: it repeats the
 * login and permission checks, fills in missing pinyin and validates the parent before writing.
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

using System.Data.SqlClient;
using System.Collections.Generic;

namespace 进销存高级版.system
{
    public partial class editDepotClass : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);

            //判断有登录
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            bool hasPower = 进销存高级版.power.get(((LoginUser)Session["login"]).UserID, "仓库类别管理-修改");

            if (!hasPower)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower2("您没有这个权限!"), true);
                return;
            }
            string queryID = Request.QueryString["id"];
            int parsedID;
            // Evaluated on every request; null for a missing or non-numeric id, in which case the
            // first load fills nothing.
            ViewState["id"] = int.TryParse(queryID, out parsedID) ? queryID : null;

            if (!IsPostBack)
            {
                if (ViewState["id"] == null)
                {
                    return;
                }
                DataTable dt = conn.ExDataTable("select * from depotclass");

                // This category and every id returned by tree.returnID for it are not offered as
                // parent.
                List<string> disList = tree.returnID(ViewState["id"].ToString(), "depotclass", "上级");
                bool pd2;
                string up = "";
                // "0" stands for top level.
                DropDownList1.Items.Add(new ListItem(" ", "0"));
                foreach (DataRow dr in dt.Rows)
                {
                    pd2 = false;
                    if (dr["id"].ToString() == ViewState["id"].ToString())
                    {
                        tb_depotclass.Text = dr["全称"].ToString();
                        tb_py.Text = dr["拼音码"].ToString();
                        tb_code.Text = dr["编码"].ToString();
                        up = dr["上级"].ToString();
                    }
                    else
                    {
                        foreach (string s in disList)
                        {
                            if (dr["id"].ToString() == s)
                            {
                                pd2 = true;
                                break;
                            }
                        }
                        if (!pd2)
                        {
                            DropDownList1.Items.Add(new ListItem(dr["全称"].ToString(), dr["id"].ToString()));
                        }
                    }
                }
                // Preselects the current parent once all items exist.
                DropDownList1.SelectedValue = up;
            }
        }

        protected void add_Click(object sender, EventArgs e)
        {
            // Page_Load's checks only register script and return, so the handler repeats them
            // before writing.
            if (Session["login"] == null || !power.get(((LoginUser)Session["login"]).UserID, "仓库类别管理-修改")) return;
            if (tb_depotclass.Text == "")
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.show("类别名称不能为空!!"), true);
                return;
            }

            string py = tb_py.Text;
            if (py == "")
            {
                // A blank pinyin field is generated from the category name.
                py = PinYin2.getpystring(tb_depotclass.Text);
            }
            int upID;
            // The parent must be an integer because it is placed unquoted in the update.
            if (!int.TryParse(DropDownList1.SelectedValue, out upID))
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.show("修改失败!"), true);
                return;
            }
            // Text values have their quotes doubled, and the ViewState id was already checked to
            // be an integer.
            string sql = string.Format("update depotclass set 全称='{0}',拼音码='{1}',编码='{2}',上级={3} where id={4}", tb_depotclass.Text.Replace("'", "''"), py.Replace("'", "''"), tb_code.Text.Replace("'", "''"), upID,ViewState["id"]);
            int i = conn.ExecuteSQL(sql);
            // Rows affected decide success, so an id with no matching row reports failure.
            if (i > 0)
            {
                string s = msgbox.show("修改成功!");
                s += js.frames_refresh();
                conn.WriteLog((LoginUser)Session["login"], "修改仓库类别:" + tb_depotclass.Text + " 成功");
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", s, true);
            }
            else
            {
                string ss = msgbox.show("修改失败!");
                conn.WriteLog((LoginUser)Session["login"], "修改仓库类别:" + tb_depotclass.Text + " 失败");
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", ss, true);
            }
        }
    }
}
