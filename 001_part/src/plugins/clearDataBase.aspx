<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="clearDataBase.aspx.cs" Inherits="进销存高级版.plugins.clearDataBase" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>清空数据库</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="clearData(); return false;">
    <table>
        <tr><td>清空内容</td><td><select id="type">
            <option value="business">业务数据</option>
        </select></td></tr>
        <tr><td></td><td>清空：单据、POS销售、调拨、库存、账务、价格历史、日志<br />
            保留：系统设置、员工、权限、基础资料、打印模板</td></tr>
        <tr><td>密码</td><td><input type="password" id="pwd" /></td></tr>
        <tr><td></td><td><input type="button" class="button" value="清空" onclick="clearData()" />
            <input type="button" class="button" value="关闭" onclick="Dialog.close()" /></td></tr>
    </table>
    </form>
    <script type="text/javascript">
        function clearData() {
            if (!$('#pwd').val()) { Dialog.alert('请输入密码!'); return; }
            if (!confirm('清空后数据不能恢复，确定要清空吗？')) { return; }
            runScript('clearDataBase.aspx', { type: $('#type').val(), pwd: $('#pwd').val() }).done(function (t) {
                $('#pwd').val('');
                if (t.indexOf('成功') >= 0) { frames_refresh(); }
            });
        }
    </script>
</body>
</html>
