/*
 * Page code-behind with an empty load handler, so it runs no server-side logic.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
namespace 进销存高级版.Base
{
    public partial class LptExcel : Page
    {
        protected void Page_Load(object sender, EventArgs e) 
        {

        }
    }
}
