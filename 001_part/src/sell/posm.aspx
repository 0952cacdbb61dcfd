<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="posm.aspx.cs" Inherits="进销存高级版.sell.posm" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>POS终端</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server"><asp:Literal ID="Literal1" runat="server"></asp:Literal></form>
    <h1>POS终端</h1>
    <div class="toolbar">
        <input type="button" class="button" value="修改" onclick="edit()" />
        <input type="button" class="button" value="删除" onclick="deleteChecked()" />
        <input type="button" class="button" value="刷新" onclick="refresh()" />
    </div>
    <table id="list" class="list"></table>
    <div id="pager" class="pager"></div>
    <script type="text/javascript">
        List.init({ select: false });
        function edit() { editChecked('../POS/editPos.aspx?id=', '修改POS终端', 460, 380); }
    </script>
</body>
</html>
