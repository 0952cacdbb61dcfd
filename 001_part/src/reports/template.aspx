<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="template.aspx.cs" Inherits="进销存高级版.reports.template" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>打印模板</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="return false;">
    <asp:TreeView ID="TreeView1" runat="server" Visible="false"></asp:TreeView>
    <div class="toolbar">
        <select id="whereName"><option value="模板名称">模板名称</option><option value="单据类型">单据类型</option></select> <input type="text" id="where" />
        <input type="button" class="button" value="查询" onclick="doSearch()" />
        <input type="button" class="button" value="添加" onclick="Dialog.open('addtemplate.aspx','添加模板',760,540)" />
        <input type="button" class="button" value="修改" onclick="edit()" />
        <input type="button" class="button" value="复制" onclick="copyChecked()" />
        <input type="button" class="button" value="删除" onclick="deleteChecked()" />
        <input type="button" class="button" value="刷新" onclick="refresh()" />
    </div>
    <table id="list" class="list"></table>
    <div id="pager" class="pager"></div>
    <asp:Literal ID="Literal1" runat="server"></asp:Literal>
    </form>
    <script type="text/javascript">
        List.init({ select: false });
        function edit() { editChecked('editTemplate.aspx?id=', '修改模板', 760, 540); }
    </script>
</body>
</html>
