namespace 进销存高级版.system
{
    public partial class listSet
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.DropDownList dr_type;
        protected global::System.Web.UI.WebControls.TextBox tb_bs;
        protected global::System.Web.UI.WebControls.DropDownList dr_separate1;
        protected global::System.Web.UI.WebControls.DropDownList dr_date;
        protected global::System.Web.UI.WebControls.DropDownList dr_separate2;
        protected global::System.Web.UI.WebControls.DropDownList dr_num;
        protected global::System.Web.UI.WebControls.DropDownList dr_zero;
    }
}
