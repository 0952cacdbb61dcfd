<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="accountClass.aspx.cs" Inherits="进销存高级版.account.accountClass" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>账务类别</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="return false;">
    <div class="toolbar">
        <input type="button" class="button" value="修改" onclick="edit()" />
        <input type="button" class="button" value="删除" onclick="deleteChecked()" />
        <input type="button" class="button" value="刷新" onclick="refresh()" />
    </div>
    <table id="list" class="list">
        <thead><tr><th style="width:1%"><input type="checkbox" onclick="allchecked(this)" /></th><th>类别名称</th><th>拼音码</th><th>编码</th></tr></thead>
    </table>
    </form>
    <script type="text/javascript">
        List.init({ pageSizes: false, select: false });
        function edit() {
            var id = checkedIds();
            if (!/^\d+$/.test(id)) { Dialog.alert('请勾选一条要修改的数据!'); return; }
            if (!$('#Checkbox' + id).attr('canEdit')) { Dialog.alert('这个类别不能修改!'); return; }
            Dialog.open('editaccountclass.aspx?id=' + id, '修改账务类别', 420, 240);
        }
    </script>
</body>
</html>
