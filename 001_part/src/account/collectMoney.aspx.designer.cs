namespace 进销存高级版.account
{
    public partial class collectMoney
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden maxMoney;
        protected global::System.Web.UI.WebControls.Literal l_listNum;
        protected global::System.Web.UI.WebControls.DropDownList dr_bank;
        protected global::System.Web.UI.WebControls.TextBox tb_money;
        protected global::System.Web.UI.WebControls.Button Button1;
    }
}
