<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="accountExcel.aspx.cs" Inherits="进销存高级版.plugins.accountExcel" %>
