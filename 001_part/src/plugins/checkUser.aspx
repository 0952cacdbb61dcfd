<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="checkUser.aspx.cs" Inherits="进销存高级版.plugins.CheckUser" %>
