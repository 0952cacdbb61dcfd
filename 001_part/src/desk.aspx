<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>欢迎</title>
    <link rel="stylesheet" type="text/css" href="css/style.css" />
</head>
<body>
    <h1>欢迎使用进销存管理系统</h1>
    <p>请从左边的菜单选择要打开的页面。</p>
    <p>没有权限打开的页面会回到这里；需要权限请联系管理员。</p>
</body>
</html>
