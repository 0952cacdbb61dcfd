<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="collect.aspx.cs" Inherits="进销存高级版.account.collect" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>应收款</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="return false;">
    <asp:TreeView ID="TreeView1" runat="server" Visible="false"></asp:TreeView>
    <div class="toolbar">
        <select id="whereName"></select> <input type="text" id="where" />
        <input type="button" class="button" value="查询" onclick="doSearch()" />
        <input type="button" class="button" value="刷新" onclick="refresh()" />
    </div>
    <table id="list" class="list"></table>
    <div id="pager" class="pager"></div>
    <asp:Literal ID="Literal1" runat="server"></asp:Literal>
    </form>
    <script type="text/javascript">
        List.init({ detail: 'loadDetail1' });
        // 查看详细 opens the same detail as the row's image
        $(document).on('click', 'a.Textdetail', function () { $(this).closest('tr').find('img.Imgdetail').click(); return false; });
        function payMoney(listNum, type) { Dialog.open('collectMoney.aspx?listNum=' + encodeURIComponent(listNum), '收款 ' + listNum, 420, 240); }
    </script>
</body>
</html>
