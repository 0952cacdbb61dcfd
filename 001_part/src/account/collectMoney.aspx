<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="collectMoney.aspx.cs" Inherits="进销存高级版.account.collectMoney" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>收款</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server">
    <input type="hidden" id="maxMoney" runat="server" />
    <table>
        <tr><td>单号</td><td><asp:Literal ID="l_listNum" runat="server" Mode="Encode"></asp:Literal></td></tr>
        <tr><td>收款账户</td><td><asp:DropDownList ID="dr_bank" runat="server"></asp:DropDownList></td></tr>
        <tr><td>收款金额</td><td><asp:TextBox ID="tb_money" runat="server"></asp:TextBox></td></tr>
        <tr><td></td><td><asp:Button ID="Button1" runat="server" Text="收款" CssClass="button" OnClick="Button1_Click" />
            <input type="button" class="button" value="关闭" onclick="Dialog.close()" /></td></tr>
    </table>
    </form>
</body>
</html>
