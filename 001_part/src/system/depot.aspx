<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="depot.aspx.cs" Inherits="进销存高级版.system.depot" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>仓库管理</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="return false;">
    <div class="toolbar">
        <input type="button" class="button" value="添加" onclick="Dialog.open('addDepot.aspx','添加仓库',460,460)" />
        <input type="button" class="button" value="修改" onclick="edit()" />
        <input type="button" class="button" value="删除" onclick="deleteChecked()" />
        <input type="button" class="button" value="刷新" onclick="refresh()" />
    </div>
    <table id="list" class="list">
        <thead><tr><th style="width:1%"><input type="checkbox" onclick="allchecked(this)" /></th><th>仓库名称</th><th>拼音码</th><th>编码</th><th>类别</th><th>管理员</th><th>备注</th></tr></thead>
    </table>
    </form>
    <script type="text/javascript">
        List.init({ pageSizes: false, select: false });
        function edit() { editChecked('editDepot.aspx?id=', '修改仓库', 460, 460); }
    </script>
</body>
</html>
