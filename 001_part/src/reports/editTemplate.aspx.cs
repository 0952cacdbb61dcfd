/*
 * Edits one document template. The first load fills the form from the template row, and the button
 * handler rechecks login and the modify permission before edit writes the changes back. Saving a
 * template as default clears the default flag on every other template of the same document type.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace 进销存高级版.reports
{
	/// <summary>
	/// editTemplate 的摘要说明。
	/// </summary>
	public class editTemplate : System.Web.UI.Page
	{
		protected HtmlHead Head1;
		protected HtmlForm form1;
		protected DropDownList listType;
		protected HtmlInputText templateName;
		protected HtmlInputCheckBox cb_default;
		protected Button Button1;
		protected HtmlTextArea templateContent;
		
		protected void Page_Load(object sender, EventArgs e)
		{
			if (Session["login"] == null)
			{
				ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!",  "../default.aspx"), true);
				return;
			}
			bool hasPower = power.get(((LoginUser) Session["login"]).UserID, "模板管理-修改");
			if (!hasPower)
			{
				ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower2("您没有这个权限!"), true);
				return;
			}
			string type = Request.QueryString["type"];
			string id = Request.QueryString["id"];
			int idValue;
			// A non-integer id becomes 0, so only a number reaches the query text.
			if (!int.TryParse(id, out idValue))
			{
				id = "0";
			}

			if (!IsPostBack)
			{
				DataTable dt = conn.ExDataTable("select * from template where id ="+id);
				string typeName = "";
				foreach (DataRow dr in dt.Rows)
				{
					// 默认 is cast straight to bool, so a null value in that column throws here.
					cb_default.Checked = (bool) dr["默认"];
					templateName.Value = dr["模板名称"].ToString();
					templateContent.Value = dr["模板内容"].ToString();
					typeName = dr["单据类型"].ToString();
				}
				// Selects the item whose text equals the stored type. If several match, the last
				// one wins; with no match the selection stays as it was.
				for (int i = 0; i < listType.Items.Count; i++)
				{
					if (listType.Items[i].Text == typeName)
					{
						listType.SelectedIndex = i;
					}
				}
			}
		}
		private void edit()
		{
            string id = Request.QueryString["id"];
            int idValue;
            if (!int.TryParse(id, out idValue))
            {
                id = "0";
            }
			string typeName = listType.SelectedValue;
			string templateNameStr = templateName.Value;
			string mdefault = cb_default.Checked ? "1" : "0";
			// Single quotes are doubled so the text can sit inside a SQL string literal.
			string content = templateContent.Value.Replace("'", "''");
			//进行数据库二处理
			string estr;
			// The user named 超级管理员 may update any template; other users only update rows whose 修改
			// flag is 1.
			if (((LoginUser) Session["login"]).Username == "超级管理员")
			{
				estr = "update template set 单据类型='{0}',模板名称='{1}',默认={2},模板内容='{3}' where id={4} ";
				estr = string.Format(estr, typeName.Replace("'", "''"), templateNameStr.Replace("'", "''"), mdefault, content, id);
			}
			else
			{
				estr = "update template set 单据类型='{0}',模板名称='{1}',默认={2},模板内容='{3}' where id={4} and 修改=1";
				estr = string.Format(estr, typeName.Replace("'", "''"), templateNameStr.Replace("'", "''"), mdefault, content, id);
			}
				int i = conn.ExecuteSQL(estr);
                string str = "";
				// i is the number of rows updated. It is 0 when the id has no row or, for other
				// users, when 修改 is not 1.
				if (i > 0)
				{
					if (mdefault == "1")
					{
						// Runs only after a successful update, leaving this template as the only
						// default for its type.
						conn.ExecuteSQL("update template set 默认=0 where 单据类型='" + typeName.Replace("'", "''") + "' and id<>" + id);
					}
					str += msgbox.show("修改模板成功!");
					conn.WriteLog((LoginUser) Session["login"], "修改模板:" + templateNameStr + " 成功!");
					ClientScript.RegisterStartupScript(this.GetType(), "", str, true);
				}
				else
				{
					str += msgbox.show("修改模板失败!");
					conn.WriteLog((LoginUser) Session["login"], "修改模板:" + templateNameStr + " 失败!");
					ClientScript.RegisterStartupScript(this.GetType(), "", str, true);
				}
		}
		protected void Button1_Click(object sender, System.EventArgs e)
		{
			// Returning from Page_Load does not stop the click event from firing, so login and
			// permission are checked again here.
			if (Session["login"] == null || !power.get(((LoginUser)Session["login"]).UserID, "模板管理-修改")) return;
			edit();
		}
	}
}
