/*
 * Defines a page class whose load handler does nothing, so requests run no server-side logic from
 * this class.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;    //可使用读写文件
using System.Text;  //可使用System.Text.StringBuilder
using org.in2bits.MyXls;

namespace 进销存高级版.plugins
{
    public partial class getProduct : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            
        }
    }
}
