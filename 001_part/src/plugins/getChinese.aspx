<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="getChinese.aspx.cs" Inherits="进销存高级版.plugins.getChinese" %>
