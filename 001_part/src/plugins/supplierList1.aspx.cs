/*
 * Lists suppliers by class: builds a one-level class tree rooted at -2 and, on a "refresh"
 * request, returns one page of supplier rows as an HTML table fragment. A tree click sends the
 * selected class id. For the root, or when no id filter is given, getIdStr collects every class
 * below -2 so the 类别 filter covers the whole subtree. The class column is shown as a name through
 * getClassName.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
namespace 进销存高级版.plugins
{
	/// <summary>
	/// supplierList1 的摘要说明。
	/// </summary>
	public class supplierList1 : System.Web.UI.Page
	{
		protected HtmlHead Head1;
		protected HtmlForm form1;
		protected TreeView TreeView1;
		protected Literal Literal1;
		/// <summary>
		/// Set from the "frames" query value on each logged-in request, before the refresh branch.
		/// </summary>
		public string _returnFrames = "";

		protected void Page_Load(object sender, System.EventArgs e)
		{
			if (Session["login"] == null)
			{
				ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
				return;
			}
			string type = Request.QueryString["type"];
			_returnFrames = Request.QueryString["frames"];

			if (type == "refresh")
			{
				string where = Request.QueryString["where"];
				string whereName = Request.QueryString["whereName"];
				string pagesize = Request.QueryString["pagesize"];
				string page = Request.QueryString["page"];
				// A missing page size becomes 15 and a missing or "0" page becomes 1. Other
				// non-numeric text throws in Convert.ToInt32 below.
				if (string.IsNullOrEmpty(pagesize))
				{
					pagesize = "15";
				}
				if (string.IsNullOrEmpty(page))
				{
					page = "1";
				}
				if (page == "0")
				{
					page = "1";
				}
				string strWhere = "";
				//----------------------------------------
				if (whereName == "id")
				{
					if (where != "")
					{
						if (where == "-1"||where == "-2")
						{
							// Both -1 and -2 expand from -2, so the filter is always -2 plus all
							// its descendants. For example, children 4 and 6 give "-2,4,6".
							string allid = "-2," + getIdStr("-2");
							allid = allid.Remove(allid.Length - 1, 1);
							strWhere = " 类别 in ("+allid+")";
						}
						else
						{
							int whereId;
							// A non-integer id is replaced by 0 before it enters the filter text.
							if (!int.TryParse(where, out whereId))
							{
								where = "0";
							}
							strWhere = " 类别=" + where;
						}
					}
				}
				else
				{
                    // With no id filter, the default is the whole -2 subtree.
                    string allid = "-2," + getIdStr("-2");
					allid = allid.Remove(allid.Length - 1, 1);
					strWhere = " 类别 in ("+allid+")";
				}
				//-------------------------------------------------------

				Response.Write(createTD("supplier", "id", Convert.ToInt32(pagesize), Convert.ToInt32(page), true, strWhere));
				Response.End();
				return;
			}

			if (!IsPostBack)
			{
				loadTree("-2");      //加载树状菜单
			}
		}
		/// <summary>
		/// 获取所有的子ID

		/// </summary>
		/// <param name="uid"></param>
		/// <returns></returns>
		private string getIdStr(string uid)
		{
			// Recursive: appends each child id with a comma, then that child's descendants. A
			// class with no children contributes an empty string.
			DataTable dt2 = conn.ExDataTable("select id from supplierclass where 上级=" + uid);
			StringBuilder sbf = new StringBuilder();
			foreach (DataRow dr2 in dt2.Rows)
			{
				sbf.Append(dr2["id"] + ",");
				sbf.Append(getIdStr(dr2["id"].ToString()));
			}
			return sbf.ToString();
		}
		//加载记录
		private void loadTree(string uid)
		{
			// Reads only the direct children of uid; deeper classes do not appear in the tree.
			DataTable dt = conn.ExDataTable("select * from supplierclass where 上级=" + uid);
			TreeView1.Nodes.Add(new TreeNode("供货商", "all", "../images/cnicon_nuvola2_1121955327140.gif", "javascript:treeSelect(-2);", ""));
			foreach (DataRow dr in dt.Rows)
			{
				TreeNode nd = new TreeNode();
				nd.Text = HttpUtility.HtmlEncode(dr["全称"].ToString());
				nd.Value = dr["id"].ToString();
				nd.NavigateUrl = "javascript:treeSelect(" + nd.Value + ");";
				// Nodes[0] is the single root added before the loop.
				TreeView1.Nodes[0].ChildNodes.Add(nd);
			}
		}

		#region TABLE 输出
		private string createTD(string tbName, string fldName, int pageSize, int pageIndex, bool orderType, string strWhere)
		{
			int recordCount;
			tableStr ts = new tableStr();
			// One fixed column list feeds both the header and the select list, keeping the
			// positional cells in header order.
			string strTHEAD = "id,全称,类别,拼音码,编码";
			//生成表头
			ts.ThStr = table.GetTH(strTHEAD, false);
			ts.DataStr = strTHEAD;
			DataTable dt = page.pagination(tbName, ts.DataStr, fldName, pageSize, pageIndex, orderType, strWhere, out recordCount);
			//生成表格
			StringBuilder stbTABLE = new StringBuilder();
			string[] dataArr = ts.DataStr.Split(',');
			int dataArrLen = dataArr.Length;
			stbTABLE.Append(ts.ThStr);
			if (dt.Rows.Count > 0)
			{
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					stbTABLE.Append("<tr class='overRow'>");
					string uid = dt.Rows[i]["id"].ToString();//id值
					for (int j = 0; j < dataArrLen; j++)
					{
						stbTABLE.Append("<td>");
						if (dataArr[j] == "类别")
						{
							// The stored 类别 id is turned into the class name with one query per
							// row.
							stbTABLE.Append(HttpUtility.HtmlEncode(getClassName(dt.Rows[i][j].ToString())));
						}
						else
						{
							stbTABLE.Append(HttpUtility.HtmlEncode(Convert.ToString(dt.Rows[i][j])));
						}
						stbTABLE.Append("</td>");
					}
					stbTABLE.Append("</tr>");
					stbTABLE.Append("\n\r");
				}
			}
			else
			{
				// With no rows, one placeholder row is emitted after the header.
				stbTABLE.Append("<tr><td style=\"width:1%\"></td><td>没有数据</td></tr>");
			}
			// The fragment ends with a <RecordCount> marker followed by the total count.
			stbTABLE.Append("<RecordCount>" + recordCount);
			return stbTABLE.ToString();
		}
		#endregion

		#region 执行sql语句返回单个值
		private string getClassName(string ID)
		{
			// Returns "" for an empty id without a query, and "" when no class matches.
			if (ID == "")
			{
				return "";
			}
			DataTable dt = conn.ExDataTable("select 全称 from supplierclass where id =" + ID);
			if (dt.Rows.Count > 0)
			{
				return dt.Rows[0][0].ToString();
			}
			return "";
		}
		#endregion
	}
}
