<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="getSelect.aspx.cs" Inherits="进销存高级版.plugins.getSelect" %>
