<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="flittingwarn.aspx.cs" Inherits="进销存高级版.stock.flittingwarn" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>库存报警</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="return false;"></form>
    <h1>库存报警</h1>
    <div class="toolbar">
        <select id="whereName"></select> <input type="text" id="where" />
        <input type="button" class="button" value="查询" onclick="doSearch()" />
        <input type="button" class="button" value="导出Excel" onclick="exportChecked('../plugins/flittingwarn.aspx?name=flittingwarn')" />
    </div>
    <table id="list" class="list"></table>
    <div id="pager" class="pager"></div>
    <script type="text/javascript">List.init({});</script>
</body>
</html>
