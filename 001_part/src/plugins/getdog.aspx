<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="getdog.aspx.cs" Inherits="进销存高级版.plugins.getdog" %>
