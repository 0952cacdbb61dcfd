namespace 进销存高级版.stock
{
    public partial class stock
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.TreeView TreeView1;

        protected global::System.Web.UI.WebControls.TreeView TreeView2;

        protected global::System.Web.UI.WebControls.Literal Literal1;
    }
}
