namespace 进销存高级版
{
    public partial class main
    {
        protected global::System.Web.UI.WebControls.Literal l_title;

        protected global::System.Web.UI.WebControls.Literal l_user_msg;

        protected global::System.Web.UI.WebControls.Literal l_post1;

        protected global::System.Web.UI.WebControls.Literal l_post2;

        protected global::System.Web.UI.WebControls.Literal ll;
    }
}
