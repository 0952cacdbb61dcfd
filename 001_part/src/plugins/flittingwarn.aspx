<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="flittingwarn.aspx.cs" Inherits="进销存高级版.plugins.flittingwarn" %>
