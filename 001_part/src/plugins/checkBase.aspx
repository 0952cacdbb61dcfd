<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="checkBase.aspx.cs" Inherits="进销存高级版.plugins.checkBase" %>
