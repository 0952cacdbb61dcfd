namespace 进销存高级版.system
{
    public partial class addDepotclass
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.TextBox tb_depotclass;
        protected global::System.Web.UI.WebControls.TextBox tb_py;
        protected global::System.Web.UI.WebControls.TextBox tb_code;
        protected global::System.Web.UI.WebControls.DropDownList DropDownList1;
        protected global::System.Web.UI.WebControls.Button add;
    }
}
