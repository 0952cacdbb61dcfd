<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="getPagesSize.aspx.cs" Inherits="进销存高级版.plugins.getPagesSize" %>
