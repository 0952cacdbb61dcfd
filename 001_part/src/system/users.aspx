<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="users.aspx.cs" Inherits="进销存高级版.system.users" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>员工管理</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="return false;">
    <table style="width:100%"><tr>
        <td style="width:170px;vertical-align:top"><asp:TreeView ID="TreeView1" runat="server"></asp:TreeView><asp:Literal ID="Literal1" runat="server"></asp:Literal></td>
        <td style="vertical-align:top">
            <div class="toolbar">
                <select id="whereName"></select> <input type="text" id="where" />
                <input type="button" class="button" value="查询" onclick="doSearch()" />
                <input type="button" class="button" value="修改" onclick="edit()" />
                <input type="button" class="button" value="删除" onclick="deleteChecked()" />
                <input type="button" class="button" value="导出Excel" onclick="exportChecked('../plugins/users2Excel.aspx')" />
                <input type="button" class="button" value="刷新" onclick="refresh()" />
            </div>
            <table id="list" class="list"></table>
            <div id="pager" class="pager"></div>
        </td>
    </tr></table>
    </form>
    <script type="text/javascript">
        List.init({});
        function edit() { editChecked('editUsers.aspx?id=', '修改员工', 620, 400); }
    </script>
</body>
</html>
