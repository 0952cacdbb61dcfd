<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="account.aspx.cs" Inherits="进销存高级版.account.account1" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>账务管理</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="return false;">
    <table width="100%"><tr>
        <td valign="top" width="170"><asp:TreeView ID="TreeView1" runat="server"></asp:TreeView></td>
        <td valign="top">
            <div class="toolbar">
                操作时间 <input type="date" id="startDate" /> 至 <input type="date" id="endDate" />
                <select id="whereName"></select> <input type="text" id="where" />
                <input type="button" class="button" value="查询" onclick="doSearch()" />
                <select id="state" onchange="List.query(this.value ? '状态' : '', this.value)">
                    <option value="">全部状态</option><option value="0">未审核</option><option value="1">已审核</option><option value="2">已作废</option><option value="3">已红冲</option>
                </select>
                <input type="button" class="button" value="添加账务" onclick="Dialog.open('addaccount.aspx','添加账务',460,300)" />
                <input type="button" class="button" value="添加银行" onclick="Dialog.open('addbank.aspx','添加银行',460,320)" />
                <input type="button" class="button" value="导出Excel" onclick="exportChecked('../plugins/accountExcel.aspx')" />
            </div>
            <table id="list" class="list"></table>
            <div id="pager" class="pager"></div>
        </td>
    </tr></table>
    <asp:Literal ID="Literal1" runat="server"></asp:Literal>
    </form>
    <script type="text/javascript">
        // the rows carry no checkbox: put one before each id, for the export
        function addTicks() {
            $('#list tr.overRow').each(function () { var td = $(this).children().first(); td.prepend('<input type="checkbox" class="checkbox" dataID="' + $.trim(td.text()) + '" /> '); });
        }
        List.init({ loaded: addTicks });
    </script>
</body>
</html>
