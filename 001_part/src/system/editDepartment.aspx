<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="editDepartment.aspx.cs" Inherits="进销存高级版.system.editDepartment" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>修改部门</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server">
    <table>
        <tr><td>部门名称</td><td><asp:TextBox ID="tb_bm" runat="server"></asp:TextBox></td></tr>
        <tr><td>拼音码</td><td><asp:TextBox ID="tb_py" runat="server"></asp:TextBox> (不填则按名称生成)</td></tr>
        <tr><td>编码</td><td><asp:TextBox ID="tb_code" runat="server"></asp:TextBox></td></tr>
        <tr><td>负责人</td><td><asp:TextBox ID="tb_fzr" runat="server"></asp:TextBox></td></tr>
        <tr><td>传真</td><td><asp:TextBox ID="tb_cz" runat="server"></asp:TextBox></td></tr>
        <tr><td>电话号码</td><td><asp:TextBox ID="tb_dh" runat="server"></asp:TextBox></td></tr>
        <tr><td>上级部门</td><td><asp:DropDownList ID="DropDownList1" runat="server"></asp:DropDownList></td></tr>
        <tr><td>备注</td><td><asp:TextBox ID="tb_bz" runat="server"></asp:TextBox></td></tr>
        <tr><td></td><td><asp:Button ID="edit" runat="server" Text="保存" CssClass="button" OnClick="edit_Click" />
            <input type="button" class="button" value="关闭" onclick="Dialog.close()" /></td></tr>
    </table>
    </form>
</body>
</html>
