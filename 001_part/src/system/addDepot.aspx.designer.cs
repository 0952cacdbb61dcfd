namespace 进销存高级版.system
{
    public partial class addDepot
    {
        protected global::System.Web.UI.WebControls.DropDownList depot_class;

        protected global::System.Web.UI.WebControls.Literal depotM;
    }
}
