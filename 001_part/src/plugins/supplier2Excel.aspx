<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="supplier2Excel.aspx.cs" Inherits="进销存高级版.plugins.supplier2Excel" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>导出Excel</title>
</head>
<body>
    <form id="form1" runat="server"></form>
</body>
</html>
