<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="powerList.cs" Inherits="进销存高级版.system.powerList" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>权限列表</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="return false;">
    <asp:Literal ID="Literal1" runat="server" EnableViewState="false"></asp:Literal>
    </form>
</body>
</html>
