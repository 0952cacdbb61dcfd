<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="addunit.aspx.cs" Inherits="进销存高级版.system.addunit" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>基本单位管理</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="return false;">
    <div class="toolbar">
        单位名称 <input type="text" id="unit" size="10" />
        拼音码 <input type="text" id="py" size="8" />
        编码 <input type="text" id="code" size="8" />
        <input type="button" class="button" value="添加" onclick="add()" />
        <input type="button" class="button" value="刷新" onclick="refresh()" />
    </div>
    <table id="list" class="list">
        <thead><tr><th style="width:1%">序号</th><th>单位名称</th><th>拼音码</th><th>编码</th><th>操作</th></tr></thead>
    </table>
    </form>
    <script type="text/javascript">
        List.init({ pageSizes: false, select: false });
        function add() { runScript('addunit.aspx', { type: 'add', unit: $('#unit').val(), py: $('#py').val(), code: $('#code').val() }); }
        function _delete(el) { if (confirm('确定要删除这个单位吗？')) { runScript('addunit.aspx', { type: 'delete', deleteID: $(el).attr('dataID') }); } }
        function edit(id) { Dialog.alert('单位不能修改,请删除后重新添加。'); }
    </script>
</body>
</html>
