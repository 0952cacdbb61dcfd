/*
 * Validates a product name for a form validator. It counts products with the same 商品名称, leaving
 * out the record being edited when editId is given. It then writes a JSON object whose
 * jsonValidateReturn array holds the field id, the error text, and "true" when the name is free or
 * "false" when it is taken. The array items are single-quoted, so jsString escapes the echoed
 * request values before they go inside the quotes.
 */
using System;
using System.Web;
using System.Web.UI;

namespace 进销存高级版.plugins
{
    /// <summary>
    /// 检验商品名称是否存在 的摘要说明
    /// </summary>
    public class checkProduct : System.Web.UI.Page
    {
        protected void Page_Load(object sender, System.EventArgs e)
        {
            string validateValue = Request.Params["validateValue"];
            string validateId = Request.Params["validateId"];
            string validateError = Request.Params["validateError"];
            string editId = Request.Params["editId"];

            // A missing validateValue (null) also passes this test; the ?? "" below then turns it
            // into an empty name.
            if (validateValue != "")
            {
                Response.ContentType = "text/plain";
                Response.AddHeader("X-Content-Type-Options", "nosniff");
                string errors;
                errors = "'" + jsString(validateId) + "','" + jsString(validateError) + "','";
                // Doubling single quotes keeps the name inside the SQL string literal.
                string safeValue = (validateValue ?? "").Replace("'", "''");
                int num;
                // An empty editId or the text "undefined" is treated as a new product, so every
                // row with that name counts.
                if (editId == "" || editId =="undefined")
                {
                    num = (int)conn.ExecuteScalarSQL("select count(*) from product where 商品名称='" + safeValue + "'");
                }
                else
                {
                    int editNum;
                    // A non-numeric editId parses to 0, so the query then leaves out only id 0.
                    int.TryParse(editId, out editNum);
                    num = (int)conn.ExecuteScalarSQL("select count(*) from product where 商品名称='" + safeValue + "' and id<>" + editNum);
                }
                if (num == 0)
                {
                    errors += "true'";
                    // For example, validateId "name" and error "exists" with no clash give
                    // {"jsonValidateReturn":['name','exists','true']}.
                    string s = "{\"jsonValidateReturn\":[" + errors + "]}";
                    Response.Write(s);
                    Response.End();
                    return;
                }
                else
                {
                    errors += "false'";
                    string s = "{\"jsonValidateReturn\":[" + errors + "]}";
                    Response.Write(s);
                    Response.End();
                    return;
                }
            }
        }

        /// <summary>
        /// 转义为单引号字符串内容
        /// </summary>
        private static string jsString(string value)
        {
            // Backslashes are escaped first, so the backslashes added by later replacements are
            // not doubled. Angle brackets become \x3c and \x3e, and CR and LF become \r and \n.
            if (value == null)
                return "";
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"")
                .Replace("<", "\\x3c").Replace(">", "\\x3e").Replace("\r", "\\r").Replace("\n", "\\n");
        }
    }
}
