<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="config.aspx.cs" Inherits="进销存高级版.system.config" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>系统参数设置</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="return false;">
    <p>公司名称 <asp:TextBox ID="companyName" runat="server" Width="300px"></asp:TextBox></p>
    <p class="checkboxDiv">
        <asp:CheckBox ID="cb_vry" runat="server" Text="登录验证码" />
        <asp:CheckBox ID="cb_post1" runat="server" Text="滚动公告" />
        <asp:CheckBox ID="cb_post2" runat="server" Text="弹出公告" />
        <asp:CheckBox ID="cb_trace1" runat="server" Text="价格跟踪" />
        <asp:CheckBox ID="cb_trace2" runat="server" Text="折扣跟踪" /><br />
        <asp:CheckBox ID="cb_depot" runat="server" Text="仓库权限" />
        <asp:CheckBox ID="cb_shenhe" runat="server" Text="直接审核" />
        <asp:CheckBox ID="cb_print" runat="server" Text="直接打印" />
        <asp:CheckBox ID="cb_recode" runat="server" Text="允许条形码重复" />
        <asp:CheckBox ID="cb_recode2" runat="server" Text="允许编码重复" /><br />
        <asp:CheckBox ID="cb_stock" runat="server" Text="库存报警" />
        <asp:CheckBox ID="cb_account" runat="server" Text="超期往来账报警" />
        <asp:CheckBox ID="cb_credit" runat="server" Text="信用额度报警" />
        <asp:CheckBox ID="cb_showStock" runat="server" Visible="false" />
    </p>
    <p><input type="button" class="button" value="保存" onclick="save()" />
        <input type="button" class="button" value="关闭" onclick="Dialog.close()" /></p>
    </form>
    <script type="text/javascript">
        function save() {
            var s = [$('#companyName').val()];
            $.each(['vry', 'post1', 'post2', 'trace1', 'trace2', 'depot', 'shenhe', 'print', 'recode', 'recode2', 'stock', 'account', 'credit'],
                function (i, n) { s.push(String($('#cb_' + n).prop('checked'))); });
            runScript('config.aspx', { type: 'edit', str: s.join('θ') });
        }
    </script>
</body>
</html>
