namespace 进销存高级版.system
{
    public partial class editDepot
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.TextBox tb_depot;

        protected global::System.Web.UI.WebControls.TextBox tb_py;

        protected global::System.Web.UI.WebControls.TextBox tb_code;

        protected global::System.Web.UI.WebControls.DropDownList depot_class;

        protected global::System.Web.UI.WebControls.TextBox tb_bz;

        protected global::System.Web.UI.WebControls.Literal depotM;
    }
}
