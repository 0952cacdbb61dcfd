namespace 进销存高级版
{
    public partial class _Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.TextBox tb_user;
        protected global::System.Web.UI.WebControls.TextBox tb_pwd;
        protected global::System.Web.UI.WebControls.Literal l_vry;
        protected global::System.Web.UI.WebControls.TextBox tb_vry;
    }
}
