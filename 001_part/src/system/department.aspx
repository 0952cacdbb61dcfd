<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="department.aspx.cs" Inherits="进销存高级版.system.department" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>部门管理</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="return false;">
    <div class="toolbar">
        <input type="button" class="button" value="添加" onclick="Dialog.open('addDepartment.aspx','添加部门',420,320)" />
        <input type="button" class="button" value="修改" onclick="edit()" />
        <input type="button" class="button" value="删除" onclick="deleteChecked()" />
        <input type="button" class="button" value="刷新" onclick="refresh()" />
    </div>
    <table id="list" class="list">
        <thead><tr><th style="width:1%"><input type="checkbox" onclick="allchecked(this)" /></th><th>部门名称</th><th>拼音码</th><th>编码</th><th>负责人</th><th>传真</th><th>电话号码</th><th>备注</th></tr></thead>
    </table>
    </form>
    <script type="text/javascript">
        List.init({ pageSizes: false, select: false });
        function edit() { editChecked('editDepartment.aspx?id=', '修改部门', 420, 320); }
    </script>
</body>
</html>
