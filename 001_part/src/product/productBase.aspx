<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="productBase.aspx.cs" Inherits="进销存高级版.product.productBase" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>商品资料</title>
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
                <select id="whereName"></select> <input type="text" id="where" />
                <input type="button" class="button" value="查询" onclick="doSearch()" />
                <input type="button" class="button" value="复制" onclick="copyChecked()" />
                <input type="button" class="button" value="删除" onclick="deleteChecked()" />
            </div>
            <table id="list" class="list"></table>
            <div id="pager" class="pager"></div>
        </td>
    </tr></table>
    <asp:Literal ID="Literal1" runat="server"></asp:Literal>
    </form>
    <script type="text/javascript">List.init({});</script>
</body>
</html>
