<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="flitting2Excel.aspx.cs" Inherits="进销存高级版.plugins.flitting2Excel" %>
