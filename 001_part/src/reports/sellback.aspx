<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="sellback.aspx.cs" Inherits="进销存高级版.reports.sellback" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>打印销售退货单</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server">
    <div class="toolbar">
        模板：<asp:DropDownList ID="templateList" runat="server" onchange="load()"></asp:DropDownList>
        <input type="button" class="button" value="打印" onclick="window.print()" />
    </div>
    </form>
    <div id="sheet"></div>
    <script type="text/javascript">
        var listNum = decodeURIComponent((/[?&]listNum=([^&]*)/.exec(location.search) || [])[1] || '');
        function load() {
            $.ajax({ url: 'sellback.aspx', data: { type: 'refresh', listNum: listNum, template: $('#templateList').val() || '' }, cache: false, dataType: 'text',
                success: function (h) { $('#sheet').html(h); } });
        }
        load();
    </script>
</body>
</html>
