namespace 进销存高级版.plugins
{
    public partial class productBaseList
    {
        protected global::System.Web.UI.WebControls.TreeView TreeView1;
    }
}
