namespace 进销存高级版.system
{
    public partial class editPwd
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.TextBox tb_old;
        protected global::System.Web.UI.WebControls.TextBox tb_new;
        protected global::System.Web.UI.WebControls.TextBox tb_verify;
        protected global::System.Web.UI.WebControls.Button Button1;
    }
}
