namespace 进销存高级版.system
{
    public partial class department
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
