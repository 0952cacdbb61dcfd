/*
 * Answers a field-validation request by checking whether an account name is free in users. It
 * writes a JSON reply that echoes validateId and validateError, followed by 'true' when no other
 * user has the name and 'false' otherwise.
 */
using System;
using System.Web;

namespace 进销存高级版.plugins
{
    public class CheckUser : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            String _Checkvalue = Request.Params["validateValue"]; 
            String _CheckId = Request.Params["validateId"];  
            String _CheckError = Request.Params["validateError"]; 
            String _editId = Request.Params["editId"]; 
            // Only an empty string skips the check; a missing parameter is null, passes, and is
            // then treated as an empty name.
            if (_Checkvalue != "")
            {
                String _strReply = "'" + HttpUtility.JavaScriptStringEncode(_CheckId) + "','" + HttpUtility.JavaScriptStringEncode(_CheckError) + "','"; 
                System.Object _fieldValue; 
                int _sFieldNum;        
                // Doubling single quotes keeps the value inside the SQL string literal.
                String _safeValue = (_Checkvalue ?? "").Replace("'", "''");
                if (_editId == "" || _editId == "undefined")
                {
                    _fieldValue = conn.ExecuteScalarSQL("select count(*) from users where 账号='" + _safeValue + "'");
                }
                else
                {
                    int _editNum;
                    // An editId that fails to parse leaves 0, so the query excludes id 0.
                    int.TryParse(_editId, out _editNum);
                    _fieldValue = conn.ExecuteScalarSQL("select count(*) from users where 账号='" + _safeValue + "' and id<>" + _editNum); 
                }
                // The cast unboxes, so it relies on the count coming back as an int.
                _sFieldNum = (int)_fieldValue;
                if (_sFieldNum == 0)
                {
                    _strReply = _strReply + "true'"; 
                    string _strShow = "{\"jsonValidateReturn\":[" + _strReply + "]}"; 
                    Response.Write(_strShow);
                    Response.End();
                }
                else
                {
                    _strReply = _strReply + "false'";
                    string _strShow = "{\"jsonValidateReturn\":[" + _strReply + "]}";
                    Response.Write(_strShow);
                    Response.End();
                }
            }
        }
    }
}
