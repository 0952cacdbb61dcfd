<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="editTemplate.aspx.cs" Inherits="进销存高级版.reports.editTemplate" ValidateRequest="false" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>修改模板</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server">
    <p>单据类型 <asp:DropDownList ID="listType" runat="server"><asp:ListItem>销售产品</asp:ListItem><asp:ListItem>销售退货</asp:ListItem><asp:ListItem>采购入库</asp:ListItem><asp:ListItem>采购退货</asp:ListItem><asp:ListItem>库存调拨</asp:ListItem></asp:DropDownList>
        模板名称 <input type="text" id="templateName" runat="server" />
        <label><input type="checkbox" id="cb_default" runat="server" />默认</label></p>
    <p>模板内容 (HTML; 单据头 {list_单号} 等, 明细行放在 {start_读取数据} 与 {end_读取数据} 之间, 合计 {statistics_总金额} 等)<br />
        <textarea id="templateContent" runat="server" rows="16"></textarea></p>
    <p><asp:Button ID="Button1" runat="server" Text="保存" CssClass="button" OnClick="Button1_Click" />
        <input type="button" class="button" value="关闭" onclick="Dialog.close()" /></p>
    </form>
</body>
</html>
