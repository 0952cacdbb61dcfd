<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="buy2Excel.aspx.cs" Inherits="进销存高级版.plugins.buy2Excel" %>
