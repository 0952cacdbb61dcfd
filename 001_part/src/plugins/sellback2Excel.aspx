<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="sellback2Excel.aspx.cs" Inherits="进销存高级版.plugins.sellback2Excel" %>
