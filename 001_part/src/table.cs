/*
 * Builds table header markup and field lists from TableSet rows. Each TableSet row configures one
 * field (字段名) of a table (表名), with its display name, width, order (排序) and visibility flag.
 * GetTable returns a header row together with the comma-joined list of visible fields, and
 * GetShowCor returns only that list. GetTableCor renders one editor row per configured field, and
 * getSearchStr joins a LIKE condition for each visible field with OR. GetTH builds a header from a
 * comma-separated list it is given, without querying. SqlText doubles single quotes in values
 * placed inside SQL string literals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Web;

namespace 进销存高级版
{
    /// <summary>
    /// All members are static and share no state, so every call queries TableSet anew.
    /// </summary>
    public class table
    {
        /// <summary>
        /// Doubles each quote, so O'Neil becomes O''Neil. A null stays null, and concatenating that
        /// null inserts nothing, which makes the literal empty.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// The first header cell is a select-all checkbox when checkbox is true, and the text "ID"
        /// otherwise. The header and DataStr list the same visible fields in the same order.
        /// </summary>
        public static tableStr GetTable(string tableName, bool checkbox,bool lastWidth100)
        {
            tableStr ts = new tableStr();

            DataTable tableSet = conn.ExDataTable("select * from TableSet where 是否显示=1 and 表名='"+ SqlText(tableName) +"' order by 排序 asc");
            var sbTh = new StringBuilder();
            var sbData = new StringBuilder();

            string show = string.Empty;
            string width = string.Empty;
            // itemCount is 1-based, so it equals the row count only on the last field. With 3
            // fields, the third header gets the classes "thleft none".
            int itemCount=1;
            sbTh.Append("<tr>\r\n");
            if (checkbox)
            {
                sbTh.Append("<th class=\"thleft\" style=\"width:1%;padding-left:5px;padding-right:5px;\">");
                sbTh.Append("<input type=\"checkbox\" onclick=\"allchecked(this)\" class='checkbox' />");
                sbTh.Append("</th>");
            }
            else
            {
                sbTh.Append("<th class=\"thleft\" style=\"padding-left:5px;padding-right:5px;width:1%;\">");
                sbTh.Append("ID");
                sbTh.Append("</th>");
            }

            foreach (DataRow dr in tableSet.Rows)
            {
                sbData.Append(dr["字段名"] + ",");
                show = dr["显示名"].ToString();
                // An empty width falls back to 100 for both the attribute and the div. A width of
                // "80" gives width='80' and width:80px.
                width = HttpUtility.HtmlEncode(dr["显示宽度"].ToString());
                sbTh.Append("<th class=\"thleft ");
                if (itemCount == tableSet.Rows.Count)
                {
                    if (width == "")
                    {
                        sbTh.Append("none\" width='100'><div class=\"cutDiv\" style=\"width:100px\">");
                    }
                    else
                    {
                        sbTh.Append("none\" width='" + width + "'><div class=\"cutDiv\" style=\"width:"+ width +"px\">");
                    }
                }
                else
                {
                    if (width == "")
                    {
                        sbTh.Append("\" width='100'><div class=\"cutDiv\" style=\"width:100px\">");
                    }
                    else
                    {
                        sbTh.Append("\" width='" + width + "'><div class=\"cutDiv\" style=\"width:"+ width +"px\">");
                    }
                }
                sbTh.Append(HttpUtility.HtmlEncode(show));
                sbTh.Append("</div></th>\r\n");
                itemCount++;
            }
           
            sbTh.Append("</tr>");

            // Removes the trailing comma. With no visible fields, DataStr is empty and the header
            // holds only the first cell.
            if (sbData.Length > 0)
            {
                sbData.Remove(sbData.Length - 1, 1);
            }
            ts.ThStr =sbTh.ToString();
            ts.DataStr = sbData.ToString();

            return ts;
        }

        public static tableStr GetTable(string tableName, bool checkbox)
        {
            // The two-argument form always passes true for the third argument.
            return GetTable(tableName, checkbox, true);
        }

        /// <summary>
        /// Splitting "" yields one empty name, so an empty corName still produces one empty header
        /// cell with class "none".
        /// </summary>
        public static string GetTH(string corName, bool checkbox)
        {
            StringBuilder sbTh = new StringBuilder();
            sbTh.Append("<tr>\r\n");
            if (checkbox)
            {
                sbTh.Append("<th class=\"thleft\">");
                sbTh.Append("<input type=\"checkbox\" onclick=\"allchecked(this)\" class=\"checkall\" />");
                sbTh.Append("</th>");
            }
            string[] ar = corName.Split(',');
            
            for (int i = 0; i < ar.Length; i++)
            {
                sbTh.Append("<th class=\"thleft ");
                if (i<ar.Length-1)
                {
                    sbTh.Append("\" >");
                }
                else 
                {
                    sbTh.Append("none\" >");
                }
               
                sbTh.Append(ar[i]);
                sbTh.Append("</th>\r\n");
            }
            sbTh.Append("</tr>");

            return sbTh.ToString();
        }
      
        /// <summary>
        /// Runs the same query as GetTable and returns the same comma-joined field list, without
        /// building any header markup.
        /// </summary>
        public static string GetShowCor(string tableName)
        {
            tableStr ts = new tableStr();

            DataTable tableSet = conn.ExDataTable("select * from TableSet where 是否显示=1 and 表名='" + SqlText(tableName) + "' order by 排序 asc");          
            var sbData = new StringBuilder();

            foreach (DataRow dr in tableSet.Rows)
            {
                sbData.Append(dr["字段名"] + ",");
            }

            if (sbData.Length > 0)
            {
                sbData.Remove(sbData.Length - 1, 1);
            }
            return sbData.ToString();
        }

        /// <summary>
        /// Unlike the other queries, this one includes hidden fields too. Each row has a
        /// display-name textbox, a show checkbox that is checked when 是否显示 is set and disabled when
        /// 允许修改 is false, and a width textbox.
        /// </summary>
        public static string GetTableCor(string TableName)
        {
            DataTable tableSet = conn.ExDataTable("select * from TableSet where 表名='" + SqlText(TableName) + "' order by 排序 asc");
            var sbData = new StringBuilder();
            string check="";
            bool alter = true;
            string canalter=string.Empty;
            foreach (DataRow dr in tableSet.Rows)
            {
                alter = (bool)dr["允许修改"];
                if ((bool)dr["是否显示"])
                {
                    check = "checked=\"checked\"";
                }
                else
                {
                    check = "";
                }
                if (alter)
                {
                    canalter = "";
                }
                else
                {
                    canalter = "disabled";
                }
                sbData.Append("<tr>");
                // The field name is carried in the cell's dataName attribute, and the display text
                // sits in the textbox beside it.
                sbData.Append("<td align=\"left\" dataName=" + dr["字段名"] + ">");
                sbData.Append("<input type=\"text\" value=\"" + HttpUtility.HtmlEncode(dr["显示名"].ToString()) + "\" style=\"padding-left:10px;padding-right:3px;\">");
                sbData.Append("</td>");
                sbData.Append("<td align=\"center\">");
                sbData.Append("<input type=\"checkbox\" "+ check +" class=\"cbshow\" "+ canalter +">");
                sbData.Append("</td>");
                sbData.Append("<td align=\"center\">");

                sbData.Append("<input type=\"text\" value=\"" + HttpUtility.HtmlEncode(dr["显示宽度"].ToString()) + "\" style=\"width:40px;text-align:center\">");
                sbData.Append("</td>");
                sbData.Append("</tr>");
            }
            return sbData.ToString();
        }
        /// <summary>
        /// Example: fields 名称 and 编码 with the search a'b give " 名称 like '%a''b%'  or 编码 like
        /// '%a''b%' ". The query has no ORDER BY, so fields appear in whatever order the database
        /// returns them. With no visible fields the result is an empty string.
        /// </summary>
        public static string getSearchStr(string tableName, string SearchStr)
        {
            DataTable tableSet = conn.ExDataTable("select 字段名 from tableset where 表名='"+ SqlText(tableName) +"' and 是否显示=1");
            var sbData = new StringBuilder();
            string safeSearch = SqlText(SearchStr);
            for (int i = 0; i < tableSet.Rows.Count; i++)
            {
                if(i==0)
                {
                    sbData.Append(" " + tableSet.Rows[i]["字段名"] + " like '%" + safeSearch + "%' ");
                }
                else
                {
                    sbData.Append(" or " + tableSet.Rows[i]["字段名"] + " like '%" + safeSearch + "%' ");
                }

            }
           
            return sbData.ToString();
        }
    }

    /// <summary>
    /// Holds GetTable's result: DataStr is the comma-joined list of visible field names, and ThStr
    /// is the header row markup.
    /// </summary>
    public class tableStr
    {
        public string DataStr { get; set; }
        public string ThStr { get; set; }
    }
}
