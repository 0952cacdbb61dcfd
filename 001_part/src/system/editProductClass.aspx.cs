/*
 * Edits one productclass row chosen by the id query-string value. On first load it reads the whole
 * table and fills the name, pinyin and code boxes from the matching row. It builds the parent
 * dropdown from the other rows, leaving out every id that tree.returnID gives for this record.
 * add_Click rechecks login and the edit permission, then writes the four fields back with an
 * update keyed by that id. Both handlers report through registered client script and log the
 * outcome.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace 进销存高级版.system
{
    public partial class editProductClass : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            bool p_upd = power.get((                (LoginUser)Session["login"]).UserID,"产品类别管理-修改");
            if (!p_upd)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower2("您没有这个权限!"), true);
                return;
            }
            // This is reassigned on every request, postbacks included, so add_Click, which runs
            // after Page_Load, reads the id of the current request.
            ViewState["id"] = Request.QueryString["id"];
            if (!IsPostBack)
            {
                if (ViewState["id"] == null)
                {
                    return;
                }
                DataTable dt = conn.ExDataTable("select * from productclass");
                List<string> l = tree.returnID(ViewState["id"].ToString(), "productclass", "上级");
                bool f;
                string upid = "";
                // The blank entry has value 0, so a row whose 上级 is 0 selects it below.
                DropDownList1.Items.Add(new ListItem(" ", "0"));
                foreach (DataRow dr in dt.Rows)
                {
                    f = false;
                    if (dr["id"].ToString() == ViewState["id"].ToString())
                    {
                        tb_productclass.Text = dr["全称"].ToString();
                        tb_py.Text = dr["拼音码"].ToString();
                        tb_code.Text = dr["编码"].ToString();
                        upid = dr["上级"].ToString();
                    }
                    else
                    {
                        // This is a linear scan of the excluded ids; a matching row sets f and is
                        // not offered as a parent.
                        foreach (string m in l)
                        {
                            if (dr["id"].ToString() == m)
                            {
                                f = true;
                                break;
                            }
                        }
                        if (!f)
                        {

                            DropDownList1.Items.Add(new ListItem(dr["全称"].ToString(), dr["id"].ToString()));


                        }
                    }
                }
                // upid stays empty if no row has the requested id.
                DropDownList1.SelectedValue = upid;








            }
        }

        private static string sqlText(string s)
        {
            return s == null ? null : s.Replace("'", "''");
        }

        protected void add_Click(object sender, EventArgs e)
        {
            // Page_Load's early return does not cancel the click event, so the checks run again
            // here.
            if (Session["login"] == null || !power.get(((LoginUser)Session["login"]).UserID, "产品类别管理-修改"))
            {
                return;
            }
            if (tb_productclass.Text == "")
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.show("类别名称不能为空!!"), true);
                return;
            }
            string p = tb_py.Text;
            if (p == "")
            {
                p = PinYin2.getpystring(tb_productclass.Text);
            }
            int upid;
            // For example, a selected value of "12" gives upid 12, and the blank item gives 0.
            int.TryParse(DropDownList1.SelectedValue, out upid);
            int id;
            // A missing id makes Convert.ToString return an empty string, so TryParse fails and id
            // becomes 0, and the update targets id=0.
            int.TryParse(Convert.ToString(ViewState["id"]), out id);
            string sql = "update productclass set 全称='{0}',拼音码='{1}',编码='{2}',上级={3} where id={4}";
            sql = string.Format(sql, sqlText(tb_productclass.Text), sqlText(p), sqlText(tb_code.Text), upid, id);
           int i= conn.ExecuteSQL(sql);
           // A result from ExecuteSQL above 0 is taken as success.
           if (i > 0)
           {
               string s = msgbox.show("修改成功!");
               s += js.frames_refresh();
               conn.WriteLog((LoginUser)Session["login"],"修改产品类别:"+tb_productclass.Text+" 成功");
               ClientScript.RegisterClientScriptBlock(this.GetType(), "", s, true);
          }
          else
          {
              string err = msgbox.show("修改失败!");
              conn.WriteLog((LoginUser)Session["login"], "修改产品类别:" + tb_productclass.Text + " 失败");
              ClientScript.RegisterClientScriptBlock(this.GetType(), "", err, true);
          }
        }
   }

}
