<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="operate_day.aspx.cs" Inherits="进销存高级版.reports.operate_day" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>每日经营状况</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="return false;">
    <div class="toolbar">
        日期 <input type="date" id="start" /> 至 <input type="date" id="end" />
        <input type="button" class="button" value="查询" onclick="refresh()" />
    </div>
    <table id="list" class="list">
        <thead><tr><th>日期</th><th>销售收入</th><th>其它收入</th><th>营收合计</th><th>采购成本</th><th>费用支出</th><th>支出合计</th><th>毛利</th></tr></thead>
    </table>
    </form>
    <script type="text/javascript">
        var today = new Date(Date.now() - new Date().getTimezoneOffset() * 60000).toISOString().substring(0, 10);
        $('#start').val(today.substring(0, 8) + '01'); $('#end').val(today);
        List.init({ pageSizes: false, select: false, data: function () { return { start: $('#start').val(), end: $('#end').val() }; } });
    </script>
</body>
</html>
