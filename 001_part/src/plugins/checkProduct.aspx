<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="checkProduct.aspx.cs" Inherits="进销存高级版.plugins.checkProduct" %>
