namespace 进销存高级版.system
{
    public partial class editDepartment
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.TextBox tb_bm;

        protected global::System.Web.UI.WebControls.TextBox tb_py;

        protected global::System.Web.UI.WebControls.TextBox tb_code;

        protected global::System.Web.UI.WebControls.TextBox tb_fzr;

        protected global::System.Web.UI.WebControls.TextBox tb_cz;

        protected global::System.Web.UI.WebControls.TextBox tb_dh;

        protected global::System.Web.UI.WebControls.DropDownList DropDownList1;

        protected global::System.Web.UI.WebControls.TextBox tb_bz;

        protected global::System.Web.UI.WebControls.Button edit;
    }
}
