namespace 进销存高级版.buy
{
    public partial class sellback1
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Literal Literal1;
    }
}
