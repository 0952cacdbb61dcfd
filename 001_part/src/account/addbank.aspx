<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="addbank.aspx.cs" Inherits="进销存高级版.account.addbank" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>添加银行</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server">
    <table>
        <tr><td>银行名称</td><td><asp:TextBox ID="tb_bank" runat="server"></asp:TextBox></td></tr>
        <tr><td>金额</td><td><asp:TextBox ID="tb_money" runat="server" Text="0"></asp:TextBox></td></tr>
        <tr><td>拼音码</td><td><asp:TextBox ID="tb_py" runat="server"></asp:TextBox></td></tr>
        <tr><td>编码</td><td><asp:TextBox ID="tb_code" runat="server"></asp:TextBox></td></tr>
        <tr><td></td><td class="checkboxDiv"><asp:CheckBox ID="cb_moren" runat="server" Text="默认" /> <asp:CheckBox ID="cb_stop" runat="server" Text="停用" /></td></tr>
        <tr><td>备注</td><td><asp:TextBox ID="tb_remarks" runat="server" Width="260px"></asp:TextBox></td></tr>
        <tr><td></td><td><asp:Button ID="add" runat="server" Text="添加" CssClass="button" OnClick="add_Click" />
            <input type="button" class="button" value="关闭" onclick="Dialog.close()" /></td></tr>
    </table>
    </form>
</body>
</html>
