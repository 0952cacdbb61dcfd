<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="sell2Excel.aspx.cs" Inherits="进销存高级版.plugins.sell2Excel" %>
