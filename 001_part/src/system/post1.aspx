<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="post1.aspx.cs" Inherits="进销存高级版.system.post1" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>滚动公告</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="return false;">
    <p>滚动公告内容(在系统参数设置里打开“滚动公告”后显示在主页面顶部):</p>
    <textarea id="content" runat="server" rows="6"></textarea>
    <p><input type="button" class="button" value="保存" onclick="save()" />
        <input type="button" class="button" value="关闭" onclick="Dialog.close()" /></p>
    </form>
    <script type="text/javascript">
        function save() { runScript('post1.aspx', { type: 'edit', editStr: encodeURIComponent($('#content').val()) }); }
    </script>
</body>
</html>
