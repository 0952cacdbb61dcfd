<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="editUsers.cs" Inherits="进销存高级版.system.editUsers" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>修改员工</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server">
    <table>
        <tr><td><asp:Label ID="l_user" runat="server" Text="账号"></asp:Label></td><td><input type="text" id="tb_name" runat="server" /></td><td><asp:Label ID="l_PY" runat="server" Text="拼音码"></asp:Label></td><td><asp:TextBox ID="tb_py" runat="server"></asp:TextBox></td></tr>
        <tr><td><asp:Label ID="l_code" runat="server" Text="编码"></asp:Label></td><td><asp:TextBox ID="tb_code" runat="server"></asp:TextBox></td><td><asp:Label ID="l_pass" runat="server" Text="证件号码"></asp:Label></td><td><asp:TextBox ID="tb_pass" runat="server"></asp:TextBox></td></tr>
        <tr><td><asp:Label ID="l_birthday" runat="server" Text="出生日期"></asp:Label></td><td><asp:TextBox ID="tb_birthday" runat="server"></asp:TextBox></td><td><asp:Label ID="l_sex" runat="server" Text="性别"></asp:Label></td><td><asp:DropDownList ID="dr_sex" runat="server"><asp:ListItem>男</asp:ListItem><asp:ListItem>女</asp:ListItem></asp:DropDownList></td></tr>
        <tr><td><asp:Label ID="l_mobile" runat="server" Text="移动电话"></asp:Label></td><td><asp:TextBox ID="tb_mobile" runat="server"></asp:TextBox></td><td><asp:Label ID="l_telephone" runat="server" Text="固定电话"></asp:Label></td><td><asp:TextBox ID="tb_telephone" runat="server"></asp:TextBox></td></tr>
        <tr><td><asp:Label ID="l_department" runat="server" Text="所属部门"></asp:Label></td><td><asp:DropDownList ID="dr_department" runat="server"></asp:DropDownList></td><td><asp:Label ID="l_Email" runat="server" Text="Email"></asp:Label></td><td><asp:TextBox ID="tb_email" runat="server"></asp:TextBox></td></tr>
        <tr><td><asp:Label ID="l_QQ" runat="server" Text="QQ"></asp:Label></td><td><asp:TextBox ID="tb_QQ" runat="server"></asp:TextBox></td><td><asp:Label ID="l_MSN" runat="server" Text="MSN"></asp:Label></td><td><asp:TextBox ID="tb_MSN" runat="server"></asp:TextBox></td></tr>
        <tr><td><asp:Label ID="l_address" runat="server" Text="联系地址"></asp:Label></td><td><asp:TextBox ID="tb_address" runat="server"></asp:TextBox></td><td><asp:Label ID="l_remarks" runat="server" Text="备注"></asp:Label></td><td><asp:TextBox ID="tb_remarks" runat="server"></asp:TextBox></td></tr>
        <tr><td><asp:Label ID="l_canLogin" runat="server" Text="允许登录"></asp:Label></td><td><asp:DropDownList ID="dr_canLogin" runat="server"><asp:ListItem Value="1">是</asp:ListItem><asp:ListItem Value="0">否</asp:ListItem></asp:DropDownList></td><td><asp:Label ID="l_powerGroup" runat="server" Text="权限组"></asp:Label></td><td><asp:DropDownList ID="dr_power" runat="server"></asp:DropDownList></td></tr>
        <tr><td><asp:Label ID="l_money" runat="server" Text="基本工资"></asp:Label></td><td><asp:TextBox ID="tb_money" runat="server"></asp:TextBox></td><td>加密狗</td><td><asp:TextBox ID="dog" runat="server"></asp:TextBox></td></tr>
        <tr><td><asp:Label ID="l_k1" runat="server" Text="扩展1"></asp:Label></td><td><asp:TextBox ID="tb_k1" runat="server"></asp:TextBox></td><td><asp:Label ID="l_k2" runat="server" Text="扩展2"></asp:Label></td><td><asp:TextBox ID="tb_k2" runat="server"></asp:TextBox></td></tr>
        <tr><td><asp:Label ID="l_k3" runat="server" Text="扩展3"></asp:Label></td><td><asp:TextBox ID="tb_k3" runat="server"></asp:TextBox></td><td><asp:Label ID="l_k4" runat="server" Text="扩展4"></asp:Label></td><td><asp:TextBox ID="tb_k4" runat="server"></asp:TextBox></td></tr>
        <tr><td></td><td colspan="3"><asp:Button ID="Button1" runat="server" Text="保存" CssClass="button" OnClick="Button1_Click" />
            <asp:Button ID="Button3" runat="server" Text="重置密码为123456" CssClass="button" OnClick="Button3_Click" />
            <input type="button" class="button" value="关闭" onclick="Dialog.close()" /></td></tr>
    </table>
    </form>
</body>
</html>
