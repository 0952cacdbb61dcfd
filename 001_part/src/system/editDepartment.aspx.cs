/*
 * Edits one department whose id arrives in the query string. Page_Load checks login and "部门管理-修改"
 * and keeps the id in ViewState only when it parses as an integer. On the first GET it fills the
 * text boxes from that department's row and the parent list from the other departments. edit_Click
 * reads the boxes and the chosen parent back and writes them in one update.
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
using System.Collections.Generic;
using System.Data.SqlClient;

namespace 进销存高级版.system
{
    public partial class editDepartment : System.Web.UI.Page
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
            bool hasPower = 进销存高级版.power.get(((LoginUser)Session["login"]).UserID, "部门管理-修改");
           
            if (!hasPower)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower2("您没有这个权限!"), true);
                return;
            }
            string queryID = Request.QueryString["id"];
            int parsedID;
            // Evaluated on every request, postbacks included. A missing or non-numeric id leaves
            // null, and then both the form fill and edit_Click do nothing.
            ViewState["id"] = int.TryParse(queryID, out parsedID) ? queryID : null;
            if (!IsPostBack)
            {
                if (ViewState["id"] == null)
                {
                    return;
                }
                // All departments are read once, and the loop both finds the edited row and builds
                // the parent choices.
                DataTable dt = conn.ExDataTable("select * from department");

                // The department itself and every id returned by tree.returnID for it are kept out
                // of the parent drop-down.
                List<string> disList = tree.returnID(ViewState["id"].ToString(), "department","上级");
                // "0" stands for top level.
                DropDownList1.Items.Add(new ListItem(" ", "0"));
                bool pd2;
                string up = "";
                foreach (DataRow dr in dt.Rows)
                {
                    pd2 = false;
                    if (dr["id"].ToString() == ViewState["id"].ToString())
                    {
                        tb_bm.Text = dr["全称"].ToString();
                        tb_py.Text = dr["拼音码"].ToString();
                        tb_code.Text = dr["编码"].ToString();
                        tb_fzr.Text = dr["负责人"].ToString();
                        tb_cz.Text = dr["传真"].ToString();
                        tb_dh.Text = dr["电话号码"].ToString();
                        tb_bz.Text = dr["备注"].ToString();

                        // Remembered so the current parent can be preselected once all items
                        // exist.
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
                        if(!pd2)
                        {
                            DropDownList1.Items.Add(new ListItem(dr["全称"].ToString(), dr["id"].ToString()));
                        }
                    }
                }
                // Set after the loop because the matching item must already be in the list.
                DropDownList1.SelectedValue = up;
            }
        }

        protected void edit_Click(object sender, EventArgs e)
        {
            if (ViewState["id"] == null)
            {
                return;
            }
            if (tb_bm.Text == "")
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.show("部门名称不能为空!"), true);
                return;
            }

            string py = tb_py.Text;
            if (py == "")
            {
                // A blank pinyin field is generated from the department name.
                py = PinYin2.getpystring(tb_bm.Text);
            }
            string bm = tb_bm.Text;
            string bh = tb_code.Text;
            string fzr = tb_fzr.Text;
            string cz = tb_cz.Text;
            string dh = tb_dh.Text;
            string bz = tb_bz.Text;
            int up;
            // The parent must be an integer because it goes unquoted into the update; "0" keeps
            // the department at top level.
            if (!int.TryParse(DropDownList1.SelectedValue, out up))
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.show("修改失败!"), true);
                return;
            }

            // Every text value has its quotes doubled, and the id comes from ViewState, already
            // known to be an integer.
            string sql = string.Format("update department set 全称='{0}',拼音码='{1}',编码='{2}',负责人='{3}',传真='{4}',电话号码='{5}',备注='{6}',上级={7} where id={8}"
                , bm.Replace("'", "''"), py.Replace("'", "''"), bh.Replace("'", "''"), fzr.Replace("'", "''"), cz.Replace("'", "''"), dh.Replace("'", "''"), bz.Replace("'", "''"), up, ViewState["id"]);
            int i = conn.ExecuteSQL(sql);
            // Success is judged by rows affected, so an id with no matching row reports failure.
            if (i > 0)
            {
                string ss = msgbox.show("修改成功!");
                ss += js.frames_refresh();
                conn.WriteLog((LoginUser)Session["login"], "修改部门:" + bm + " 成功");
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", ss, true);
            }
            else
            {
                conn.WriteLog((LoginUser)Session["login"], "修改部门:" + bm + " 失败");
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.show("修改失败!"), true);
            }
        }
    }
}
