<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="editPwd.aspx.cs" Inherits="进销存高级版.system.editPwd" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>修改密码</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server">
    <table>
        <tr><td>原密码</td><td><asp:TextBox ID="tb_old" runat="server" TextMode="Password"></asp:TextBox></td></tr>
        <tr><td>新密码</td><td><asp:TextBox ID="tb_new" runat="server" TextMode="Password"></asp:TextBox></td></tr>
        <tr><td>确认新密码</td><td><asp:TextBox ID="tb_verify" runat="server" TextMode="Password"></asp:TextBox></td></tr>
        <tr><td></td><td><asp:Button ID="Button1" runat="server" Text="修改" CssClass="button" OnClick="Button1_Click" />
            <input type="button" class="button" value="关闭" onclick="Dialog.close()" /></td></tr>
    </table>
    </form>
</body>
</html>
