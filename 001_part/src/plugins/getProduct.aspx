<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="getProduct.aspx.cs" Inherits="进销存高级版.plugins.getProduct" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>商品</title>
</head>
<body>
    <form id="form1" runat="server"></form>
</body>
</html>
