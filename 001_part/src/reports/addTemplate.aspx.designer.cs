namespace 进销存高级版.reports
{
    public partial class addTemplate
    {
        protected global::System.Web.UI.WebControls.DropDownList listType;

        protected global::System.Web.UI.HtmlControls.HtmlInputText templateName;

        protected global::System.Web.UI.HtmlControls.HtmlInputCheckBox cb_default;

        protected global::System.Web.UI.HtmlControls.HtmlTextArea templateContent;
    }
}
