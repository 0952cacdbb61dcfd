<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="editSupplier.aspx.cs" Inherits="进销存高级版.Base.editSupplier" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>修改往来单位</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="return false;">
        <table>
            <tr><td><asp:Label ID="l_user" runat="server" Text="全称"></asp:Label></td><td><asp:TextBox ID="tb_name" runat="server"></asp:TextBox></td><td><asp:Label ID="l_PY" runat="server" Text="拼音码"></asp:Label></td><td><asp:TextBox ID="tb_py" runat="server"></asp:TextBox></td></tr>
            <tr><td><asp:Label ID="l_code" runat="server" Text="编码"></asp:Label></td><td><asp:TextBox ID="tb_code" runat="server"></asp:TextBox></td><td><asp:Label ID="l_pass" runat="server" Text="类别"></asp:Label></td><td><asp:DropDownList ID="dr_class" runat="server"></asp:DropDownList></td></tr>
            <tr><td><asp:Label ID="l_birthday" runat="server" Text="银行账号"></asp:Label></td><td><asp:TextBox ID="tb_bank" runat="server"></asp:TextBox></td><td><asp:Label ID="l_sex" runat="server" Text="联系人"></asp:Label></td><td><asp:TextBox ID="tb_contact" runat="server"></asp:TextBox></td></tr>
            <tr><td><asp:Label ID="Label2" runat="server" Text="移动电话"></asp:Label></td><td><asp:TextBox ID="tb_mobile" runat="server"></asp:TextBox></td><td><asp:Label ID="l_mobile" runat="server" Text="固定电话"></asp:Label></td><td><asp:TextBox ID="tb_telephone" runat="server"></asp:TextBox></td></tr>
            <tr><td><asp:Label ID="Label1" runat="server" Text="传真"></asp:Label></td><td><asp:TextBox ID="tb_fax" runat="server"></asp:TextBox></td><td><asp:Label ID="l_telephone" runat="server" Text="电子邮件"></asp:Label></td><td><asp:TextBox ID="tb_email" runat="server"></asp:TextBox></td></tr>
            <tr><td><asp:Label ID="l_department" runat="server" Text="邮政编码"></asp:Label></td><td><asp:TextBox ID="tb_postalcode" runat="server"></asp:TextBox></td><td><asp:Label ID="l_Email" runat="server" Text="地址"></asp:Label></td><td><asp:TextBox ID="tb_address" runat="server"></asp:TextBox></td></tr>
            <tr><td><asp:Label ID="l_QQ" runat="server" Text="税号"></asp:Label></td><td><asp:TextBox ID="tb_duty" runat="server"></asp:TextBox></td><td><asp:Label ID="l_address" runat="server" Text="备注"></asp:Label></td><td><asp:TextBox ID="tb_remarks" runat="server"></asp:TextBox></td></tr>
            <tr><td><asp:Label ID="Label3" runat="server" Text="预设售价"></asp:Label></td><td><asp:DropDownList ID="dr_price" runat="server"></asp:DropDownList></td><td><asp:Label ID="Label4" runat="server" Text="预设折扣"></asp:Label></td><td><asp:DropDownList ID="dr_discount" runat="server"></asp:DropDownList></td></tr>
            <tr><td><asp:Label ID="Label5" runat="server" Text="期初应收款"></asp:Label></td><td><asp:TextBox ID="tb_qcysk" runat="server"></asp:TextBox></td><td><asp:Label ID="Label6" runat="server" Text="期初应付款"></asp:Label></td><td><asp:TextBox ID="tb_qcyfk" runat="server"></asp:TextBox></td></tr>
            <tr><td><asp:Label ID="Label7" runat="server" Text="应收信用额度"></asp:Label></td><td><asp:TextBox ID="tb_ysxyed" runat="server"></asp:TextBox></td><td><asp:Label ID="Label8" runat="server" Text="应付信用额度"></asp:Label></td><td><asp:TextBox ID="tb_yfxyed" runat="server"></asp:TextBox></td></tr>
            <tr><td><asp:Label ID="Label9" runat="server" Text="累计应收款"></asp:Label></td><td><asp:TextBox ID="tb_ljysk" runat="server"></asp:TextBox></td><td><asp:Label ID="Label10" runat="server" Text="累计应付款"></asp:Label></td><td><asp:TextBox ID="tb_ljyfk" runat="server"></asp:TextBox></td></tr>
            <tr><td><asp:Label ID="Label11" runat="server" Text="默认收款期限"></asp:Label></td><td><asp:TextBox ID="tb_skqx" runat="server"></asp:TextBox></td><td><asp:Label ID="Label12" runat="server" Text="默认付款期限"></asp:Label></td><td><asp:TextBox ID="tb_fkqx" runat="server"></asp:TextBox></td></tr>
            <tr><td><asp:Label ID="l_k1" runat="server" Text="扩展1"></asp:Label></td><td><asp:TextBox ID="tb_k1" runat="server"></asp:TextBox></td><td><asp:Label ID="l_k2" runat="server" Text="扩展2"></asp:Label></td><td><asp:TextBox ID="tb_k2" runat="server"></asp:TextBox></td></tr>
            <tr><td><asp:Label ID="l_k3" runat="server" Text="扩展3"></asp:Label></td><td><asp:TextBox ID="tb_k3" runat="server"></asp:TextBox></td><td><asp:Label ID="l_k4" runat="server" Text="扩展4"></asp:Label></td><td><asp:TextBox ID="tb_k4" runat="server"></asp:TextBox></td></tr>
        </table>
        <div class="toolbar"><input type="button" class="button" value="保存" onclick="save()" /></div>
    </form>
    <script type="text/javascript">
        // the 28 fields, in the order of the page's update, joined by θ and posted (the page changes nothing on a GET)
        function save() {
            var v = $('#form1 :text, #form1 select').map(function () { return this.value; }).get();
            $.post('editSupplier.aspx?type=edit&id=' + (/[?&]id=(\d+)/.exec(location.search) || [])[1], { editStr: v.join('θ') }, function (t) {
                if (/<html[\s>]|<!DOCTYPE/i.test(t)) { location.reload(); } else { $.globalEval(t); }
            }, 'text');
        }
    </script>
</body>
</html>
