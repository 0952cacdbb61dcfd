<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="editaccountclass.aspx.cs" Inherits="进销存高级版.account.editaccountclass" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>修改账务类别</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server">
    <table>
        <tr><td>类别名称</td><td><asp:TextBox ID="tb_accounttclass" runat="server"></asp:TextBox></td></tr>
        <tr><td>拼音码</td><td><asp:TextBox ID="tb_py" runat="server"></asp:TextBox> (不填则按名称生成)</td></tr>
        <tr><td>编码</td><td><asp:TextBox ID="tb_code" runat="server"></asp:TextBox></td></tr>
        <tr><td>上级类别</td><td><asp:DropDownList ID="DropDownList1" runat="server"></asp:DropDownList></td></tr>
        <tr><td></td><td><asp:Button ID="add" runat="server" Text="保存" CssClass="button" OnClick="add_Click" />
            <input type="button" class="button" value="关闭" onclick="Dialog.close()" /></td></tr>
    </table>
    </form>
</body>
</html>
