namespace 进销存高级版.product
{
    public partial class productBase
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.TreeView TreeView1;

        protected global::System.Web.UI.WebControls.Literal Literal1;
    }
}
