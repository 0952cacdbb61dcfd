<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="supplierList.aspx.cs" Inherits="进销存高级版.plugins.supplierList" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>选择客户</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="return false;">
    <table width="100%"><tr>
        <td valign="top" width="150"><asp:TreeView ID="TreeView1" runat="server"></asp:TreeView></td>
        <td valign="top">
            <table id="list" class="list"></table>
            <div id="pager" class="pager"></div>
        </td>
    </tr></table>
    <asp:Literal ID="Literal1" runat="server"></asp:Literal>
    </form>
    <script type="text/javascript">
        // the frame that opened this dialog (query key frames; else the content frame)
        var back = window.top.frames['<%= HttpUtility.JavaScriptStringEncode(_returnFrames ?? "") %>'] || window.top.frames[0];
        // a click on a row hands its id and 全称 back to back.returnSupplier(id, name)
        $(document).on('click', '#list tr.overRow', function () {
            var td = $(this).children();
            if (typeof back.returnSupplier === 'function') { back.returnSupplier(td.eq(0).text(), td.eq(1).text()); }
            Dialog.close();
        });
        List.init({ select: false });
    </script>
</body>
</html>
