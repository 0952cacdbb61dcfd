<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="addDepot.aspx.cs" Inherits="进销存高级版.system.addDepot" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>添加仓库</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="return false;">
    <table>
        <tr><td>仓库名称</td><td><input type="text" id="tb_depot" /></td></tr>
        <tr><td>拼音码</td><td><input type="text" id="tb_py" /></td></tr>
        <tr><td>编码</td><td><input type="text" id="tb_code" /></td></tr>
        <tr><td>类别</td><td><asp:DropDownList ID="depot_class" runat="server"></asp:DropDownList></td></tr>
        <tr><td>备注</td><td><input type="text" id="tb_bz" /></td></tr>
        <tr><td style="vertical-align:top">管理员</td><td><table class="list"><asp:Literal ID="depotM" runat="server"></asp:Literal></table></td></tr>
        <tr><td></td><td><input type="button" class="button" value="添加" onclick="save()" />
            <input type="button" class="button" value="关闭" onclick="Dialog.close()" /></td></tr>
    </table>
    </form>
    <script type="text/javascript">
        function save() {
            var m = $('input.checkbox[data]:checked').map(function () { return $(this).attr('data'); }).get().join(',');
            var s = [$('#tb_depot').val(), $('#tb_py').val(), $('#tb_code').val(), $('#tb_bz').val(), m, $('#depot_class').val()].join('θ');
            runScript('addDepot.aspx', { type: 'add', addStr: s });
        }
    </script>
</body>
</html>
