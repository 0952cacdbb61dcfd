<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="stock.aspx.cs" Inherits="进销存高级版.stock.stock" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>库存查询</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="return false;">
    <table width="100%"><tr>
        <td valign="top" width="170">
            <asp:TreeView ID="TreeView1" runat="server"></asp:TreeView>
            <asp:TreeView ID="TreeView2" runat="server"></asp:TreeView>
        </td>
        <td valign="top">
            <div class="toolbar">
                <select id="whereName"></select> <input type="text" id="where" />
                <input type="button" class="button" value="查询" onclick="doSearch()" />
                <input type="button" class="button" value="导出Excel" onclick="exportChecked('../plugins/stock.aspx?name=stock')" />
                <input type="button" class="button" value="删除" onclick="deleteChecked()" />
            </div>
            <table id="list" class="list"></table>
            <div id="pager" class="pager"></div>
        </td>
    </tr></table>
    <asp:Literal ID="Literal1" runat="server"></asp:Literal>
    </form>
    <script type="text/javascript">
        // the class tree, the depot tree and the search field filter together: names and values joined by θ
        var pick = { cls: 0, depot: 0 };
        function doSearch() {
            var n = [], v = [], text = $.trim($('#where').val());
            if (pick.cls) { n.push('id'); v.push(pick.cls); }
            if (pick.depot) { n.push('c'); v.push(pick.depot); }
            if (text) { n.push($('#whereName').val()); v.push(text); }
            List.query(n.join('θ'), v.join('θ'));
        }
        function treeSelect(id) { pick.cls = id; doSearch(); }
        function treeSelect2(id) { pick.depot = id; doSearch(); }
        List.init({});
    </script>
</body>
</html>
