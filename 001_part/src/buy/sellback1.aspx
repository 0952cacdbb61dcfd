<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="sellback1.aspx.cs" Inherits="进销存高级版.buy.sellback1" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>销售退货</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server"><asp:Literal ID="Literal1" runat="server"></asp:Literal></form>
    <h1>销售退货</h1>
    <div class="toolbar">
        <select id="dateType"><option value="制单时间">制单时间</option><option value="付款日期">付款日期</option></select>
        <input type="date" id="startDate" /> 至 <input type="date" id="endDate" />
        <select id="whereName"></select> <input type="text" id="where" />
        <input type="button" class="button" value="查询" onclick="doSearch()" />
        <select id="state" onchange="this.value ? List.query('状态', this.value) : List.query('id', '')">
            <option value="">全部状态</option><option value="0">未审核</option><option value="1">已审核</option><option value="2">已作废</option><option value="3">已红冲</option>
        </select>
        <input type="button" class="button" value="删除90天前的单据" onclick="if (confirm('确定删除90天前的单据？')) runScript('sellback1.aspx', { type: 'delete' })" />
        <input type="button" class="button" value="导出Excel" onclick="exportChecked('../plugins/sellback2Excel.aspx')" />
    </div>
    <table id="list" class="list"></table>
    <div id="pager" class="pager"></div>
    <script type="text/javascript">
        List.init({ print: '../reports/sellback.aspx', loaded: addTicks });
    </script>
</body>
</html>
