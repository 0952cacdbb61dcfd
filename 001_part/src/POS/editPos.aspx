<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="editPos.aspx.cs" Inherits="进销存高级版.POS.editPos" ViewStateEncryptionMode="Always" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>修改POS终端</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server">
    <table>
        <tr><td>POS机名称</td><td><asp:TextBox ID="posName" runat="server"></asp:TextBox></td></tr>
        <tr><td>编码</td><td><asp:TextBox ID="code" runat="server"></asp:TextBox></td></tr>
        <tr><td>密码</td><td><asp:TextBox ID="pwd" runat="server" TextMode="Password"></asp:TextBox> (不填则不修改)</td></tr>
        <tr><td>拼音码</td><td><asp:TextBox ID="py" runat="server"></asp:TextBox></td></tr>
        <tr><td>出货仓库</td><td><asp:DropDownList ID="dr_depot" runat="server"></asp:DropDownList></td></tr>
        <tr><td>现金支付方式</td><td><asp:DropDownList ID="dr_cash" runat="server"></asp:DropDownList></td></tr>
        <tr><td>银行卡支付方式</td><td><asp:DropDownList ID="dr_bank" runat="server"></asp:DropDownList></td></tr>
        <tr><td>默认业务员</td><td><asp:DropDownList ID="dr_users" runat="server"></asp:DropDownList></td></tr>
        <tr><td>打印方式</td><td><asp:DropDownList ID="dr_print" runat="server">
            <asp:ListItem Value="0">不打印</asp:ListItem><asp:ListItem Value="1">打印小票</asp:ListItem></asp:DropDownList></td></tr>
        <tr><td></td><td><asp:CheckBox ID="cb_shenhe" runat="server" Text="立即审核" /></td></tr>
        <tr><td>备注</td><td><asp:TextBox ID="remarks" runat="server"></asp:TextBox></td></tr>
        <tr><td></td><td><asp:Button ID="Button1" runat="server" Text="保存" CssClass="button" OnClick="Button1_Click" />
            <input type="button" class="button" value="关闭" onclick="Dialog.close()" /></td></tr>
    </table>
    </form>
</body>
</html>
