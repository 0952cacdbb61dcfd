<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="table2excel.aspx.cs" Inherits="进销存高级版.plugins.table2excel" %>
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
