<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="autocomplete.cs" Inherits="进销存高级版.plugins.autocomplete" %>
