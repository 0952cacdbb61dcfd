<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="clearDataBase.aspx.cs" Inherits="进销存高级版.plugins.clearDataBase" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>清空数据库</title></head>
<body><form id="form1" runat="server"></form></body>
</html>
