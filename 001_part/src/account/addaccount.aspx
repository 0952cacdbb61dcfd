<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="addcount.aspx.cs" Inherits="进销存高级版.account.addcount" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>添加账务</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server">
    <table>
        <tr><td>账务类别</td><td><asp:DropDownList ID="dr_class" runat="server"></asp:DropDownList> (选择子类别)</td></tr>
        <tr><td>银行账户</td><td><asp:DropDownList ID="dr_bank" runat="server"></asp:DropDownList></td></tr>
        <tr><td>金额</td><td><asp:TextBox ID="tb_money" runat="server"></asp:TextBox> (支出类自动记为负数)</td></tr>
        <tr><td>备注</td><td><asp:TextBox ID="tb_remarks" runat="server" Width="260px"></asp:TextBox></td></tr>
        <tr><td></td><td><asp:Button ID="add" runat="server" Text="添加" CssClass="button" OnClick="add_Click" />
            <input type="button" class="button" value="关闭" onclick="Dialog.close()" /></td></tr>
    </table>
    </form>
</body>
</html>
