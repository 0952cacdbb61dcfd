<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="powerGroup.aspx.cs" Inherits="进销存高级版.system.powerGroup" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>权限组管理</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="return false;">
    <div class="toolbar">
        <input type="button" class="button" value="添加" onclick="Dialog.open('addPowerGroup.aspx','添加权限组',760,540)" />
        <input type="button" class="button" value="修改" onclick="edit()" />
        <input type="button" class="button" value="删除" onclick="deleteChecked()" />
        <input type="button" class="button" value="刷新" onclick="refresh()" />
        <input type="button" class="button" value="权限列表" onclick="Dialog.open('powerList.aspx','权限列表',760,540)" />
    </div>
    <table id="list" class="list">
        <thead><tr><th style="width:1%"><input type="checkbox" onclick="allchecked(this)" /></th><th>权限组名称</th><th>说明</th></tr></thead>
    </table>
    </form>
    <script type="text/javascript">
        List.init({ pageSizes: false, select: false });
        function edit() { editChecked('editPowerGroup.aspx?id=', '修改权限组', 760, 540); }
    </script>
</body>
</html>
