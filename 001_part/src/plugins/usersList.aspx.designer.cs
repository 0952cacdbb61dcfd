namespace 进销存高级版.plugins
{
    public partial class usersList
    {
        protected global::System.Web.UI.WebControls.TreeView TreeView1;
    }
}
