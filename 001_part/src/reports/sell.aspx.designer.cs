namespace 进销存高级版.reports
{
    public partial class sell
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.DropDownList templateList;
    }
}
