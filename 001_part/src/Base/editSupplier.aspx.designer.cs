namespace 进销存高级版.Base
{
    public partial class editSupplier
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.Label l_user;
        protected global::System.Web.UI.WebControls.TextBox tb_name;
        protected global::System.Web.UI.WebControls.Label l_PY;
        protected global::System.Web.UI.WebControls.TextBox tb_py;
        protected global::System.Web.UI.WebControls.Label l_code;
        protected global::System.Web.UI.WebControls.TextBox tb_code;
        protected global::System.Web.UI.WebControls.Label l_pass;
        protected global::System.Web.UI.WebControls.DropDownList dr_class;
        protected global::System.Web.UI.WebControls.Label l_birthday;
        protected global::System.Web.UI.WebControls.TextBox tb_bank;
        protected global::System.Web.UI.WebControls.Label l_sex;
        protected global::System.Web.UI.WebControls.TextBox tb_contact;
        protected global::System.Web.UI.WebControls.Label Label2;
        protected global::System.Web.UI.WebControls.TextBox tb_mobile;
        protected global::System.Web.UI.WebControls.Label l_mobile;
        protected global::System.Web.UI.WebControls.TextBox tb_telephone;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::System.Web.UI.WebControls.TextBox tb_fax;
        protected global::System.Web.UI.WebControls.Label l_telephone;
        protected global::System.Web.UI.WebControls.TextBox tb_email;
        protected global::System.Web.UI.WebControls.Label l_department;
        protected global::System.Web.UI.WebControls.TextBox tb_postalcode;
        protected global::System.Web.UI.WebControls.Label l_Email;
        protected global::System.Web.UI.WebControls.TextBox tb_address;
        protected global::System.Web.UI.WebControls.Label l_QQ;
        protected global::System.Web.UI.WebControls.TextBox tb_duty;
        protected global::System.Web.UI.WebControls.Label l_address;
        protected global::System.Web.UI.WebControls.TextBox tb_remarks;
        protected global::System.Web.UI.WebControls.Label Label3;
        protected global::System.Web.UI.WebControls.DropDownList dr_price;
        protected global::System.Web.UI.WebControls.Label Label4;
        protected global::System.Web.UI.WebControls.DropDownList dr_discount;
        protected global::System.Web.UI.WebControls.Label Label5;
        protected global::System.Web.UI.WebControls.TextBox tb_qcysk;
        protected global::System.Web.UI.WebControls.Label Label6;
        protected global::System.Web.UI.WebControls.TextBox tb_qcyfk;
        protected global::System.Web.UI.WebControls.Label Label7;
        protected global::System.Web.UI.WebControls.TextBox tb_ysxyed;
        protected global::System.Web.UI.WebControls.Label Label8;
        protected global::System.Web.UI.WebControls.TextBox tb_yfxyed;
        protected global::System.Web.UI.WebControls.Label Label9;
        protected global::System.Web.UI.WebControls.TextBox tb_ljysk;
        protected global::System.Web.UI.WebControls.Label Label10;
        protected global::System.Web.UI.WebControls.TextBox tb_ljyfk;
        protected global::System.Web.UI.WebControls.Label Label11;
        protected global::System.Web.UI.WebControls.TextBox tb_skqx;
        protected global::System.Web.UI.WebControls.Label Label12;
        protected global::System.Web.UI.WebControls.TextBox tb_fkqx;
        protected global::System.Web.UI.WebControls.Label l_k1;
        protected global::System.Web.UI.WebControls.TextBox tb_k1;
        protected global::System.Web.UI.WebControls.Label l_k2;
        protected global::System.Web.UI.WebControls.TextBox tb_k2;
        protected global::System.Web.UI.WebControls.Label l_k3;
        protected global::System.Web.UI.WebControls.TextBox tb_k3;
        protected global::System.Web.UI.WebControls.Label l_k4;
        protected global::System.Web.UI.WebControls.TextBox tb_k4;
    }
}
