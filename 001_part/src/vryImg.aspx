<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="vryImg.aspx.cs" Inherits="进销存高级版.vryImg" %>
