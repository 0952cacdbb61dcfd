namespace 进销存高级版.Base
{
    public partial class LptExcel
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
