<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="LptExcel.aspx.cs" Inherits="进销存高级版.Base.LptExcel" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>导出Excel</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
</head>
<body>
    <form id="form1" runat="server"></form>
</body>
</html>
