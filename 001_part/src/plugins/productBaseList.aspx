<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="productBaseList.aspx.cs" Inherits="进销存高级版.plugins.productBaseList" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>选择商品</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="return false;">
    <table width="100%"><tr>
        <td valign="top" width="150"><asp:TreeView ID="TreeView1" runat="server"></asp:TreeView></td>
        <td valign="top">
            <div class="toolbar">
                <select id="whereName"><option>商品名</option><option>拼音码</option><option>编码</option><option>条形码</option></select>
                <input type="text" id="where" /> <input type="button" class="button" value="查询" onclick="doSearch()" />
                <input type="button" class="button" value="确定" onclick="pick()" />
            </div>
            <table id="list" class="list"></table>
            <div id="pager" class="pager"></div>
        </td>
    </tr></table>
    </form>
    <script type="text/javascript">
        // the frame that opened this dialog (query key frames; else the content frame)
        var back = window.top.frames['<%= HttpUtility.JavaScriptStringEncode(_returnFrames ?? "") %>'] || window.top.frames[0];
        // ticked products: their unit ids go back as "1,2,3" to back.returnProduct(ids)
        function pick() {
            var ids = $('#list input.checkbox:checked').map(function () { return this.value; }).get().join(',');
            if (!ids) { Dialog.alert('请先勾选商品!'); return; }
            if (typeof back.returnProduct === 'function') { back.returnProduct(ids); }
            Dialog.close();
        }
        List.init({ select: false });
    </script>
</body>
</html>
