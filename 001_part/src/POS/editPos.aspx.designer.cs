namespace 进销存高级版.POS
{
    public partial class editPos
    {
        protected global::System.Web.UI.WebControls.TextBox posName;

        protected global::System.Web.UI.WebControls.TextBox code;

        protected global::System.Web.UI.WebControls.TextBox py;

        protected global::System.Web.UI.WebControls.TextBox pwd;

        protected global::System.Web.UI.WebControls.DropDownList dr_depot;

        protected global::System.Web.UI.WebControls.DropDownList dr_cash;

        protected global::System.Web.UI.WebControls.DropDownList dr_bank;

        protected global::System.Web.UI.WebControls.DropDownList dr_users;

        protected global::System.Web.UI.WebControls.DropDownList dr_print;

        protected global::System.Web.UI.WebControls.CheckBox cb_shenhe;

        protected global::System.Web.UI.WebControls.TextBox remarks;

        protected global::System.Web.UI.WebControls.Button Button1;
    }
}
