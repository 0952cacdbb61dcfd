<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="editPowerGroup.aspx.cs" Inherits="进销存高级版.system.editPowerGroup" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>修改权限组</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="return false;">
    <div class="toolbar">
        权限组名称 <input type="text" id="powergroup" runat="server" />
        说明 <input type="text" id="caption" runat="server" />
        <label><input type="checkbox" onclick="$('#rights input').prop('checked', this.checked)" />全选</label>
        <input type="button" class="button" value="保存" onclick="save()" />
        <input type="button" class="button" value="关闭" onclick="Dialog.close()" />
    </div>
    <div id="rights"><asp:Literal ID="Literal1" runat="server" EnableViewState="false"></asp:Literal></div>
    </form>
    <script type="text/javascript">
        function save() {
            var ids = $('#rights input:checked').map(function () { return this.value + 'Φ'; }).get().join('');
            runScript('editPowerGroup.aspx' + location.search, { type: 'edit', str: $('#powergroup').val() + 'Φ' + $('#caption').val() + 'τ' + ids });
        }
    </script>
</body>
</html>
