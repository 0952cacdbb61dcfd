<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="listSet.aspx.cs" Inherits="进销存高级版.system.listSet" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>单据编号设置</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="return false;">
    <table>
        <tr><td>单据类型</td><td><asp:DropDownList ID="dr_type" runat="server" onchange="getDetail()"></asp:DropDownList></td></tr>
        <tr><td>单据标识</td><td><asp:TextBox ID="tb_bs" runat="server" Width="80px"></asp:TextBox></td></tr>
        <tr><td>分隔符1</td><td><asp:DropDownList ID="dr_separate1" runat="server"><asp:ListItem Value="">无</asp:ListItem><asp:ListItem>-</asp:ListItem><asp:ListItem>_</asp:ListItem><asp:ListItem>/</asp:ListItem></asp:DropDownList></td></tr>
        <tr><td>日期格式</td><td><asp:DropDownList ID="dr_date" runat="server"><asp:ListItem Value="">无</asp:ListItem><asp:ListItem>yyyyMMdd</asp:ListItem><asp:ListItem>yyMMdd</asp:ListItem><asp:ListItem>yyyyMM</asp:ListItem><asp:ListItem>yyMM</asp:ListItem><asp:ListItem>yyyy</asp:ListItem></asp:DropDownList></td></tr>
        <tr><td>分隔符2</td><td><asp:DropDownList ID="dr_separate2" runat="server"><asp:ListItem Value="">无</asp:ListItem><asp:ListItem>-</asp:ListItem><asp:ListItem>_</asp:ListItem><asp:ListItem>/</asp:ListItem></asp:DropDownList></td></tr>
        <tr><td>流水号位数</td><td><asp:DropDownList ID="dr_num" runat="server"><asp:ListItem>3</asp:ListItem><asp:ListItem>4</asp:ListItem><asp:ListItem>5</asp:ListItem><asp:ListItem>6</asp:ListItem><asp:ListItem>7</asp:ListItem><asp:ListItem>8</asp:ListItem></asp:DropDownList></td></tr>
        <tr><td>流水号清零</td><td><asp:DropDownList ID="dr_zero" runat="server"><asp:ListItem Value="day">每天</asp:ListItem><asp:ListItem Value="month">每月</asp:ListItem><asp:ListItem Value="year">每年</asp:ListItem></asp:DropDownList></td></tr>
        <tr><td>示例</td><td><span class="exampleLabel"></span></td></tr>
        <tr><td></td><td><input type="button" class="button" value="保存" onclick="save()" />
            <input type="button" class="button" value="流水号清零" onclick="runScript('listSet.aspx', { type: 'Zero', Str: $('#dr_type').val() })" />
            <input type="button" class="button" value="全部清零" onclick="if (confirm('确定要把全部单据的流水号清零吗？')) runScript('listSet.aspx', { type: 'allZero' })" />
            <input type="button" class="button" value="关闭" onclick="Dialog.close()" /></td></tr>
    </table>
    </form>
    <script type="text/javascript">
        function fields() { return [$('#tb_bs').val(), $('#dr_separate1').val(), $('#dr_date').val(), $('#dr_separate2').val(), $('#dr_num').val()]; }
        function example() { runScript('listSet.aspx', { type: 'example', Str: fields().join('θ') }); }
        function getDetail() { runScript('listSet.aspx', { type: 'getDetail', Str: $('#dr_type').val() }); }
        function save() { runScript('listSet.aspx', { type: 'save', Str: [$('#dr_type').val()].concat(fields()).join('θ') }); }
        $('#dr_zero').prop('disabled', true); // 清零方式只显示,保存时不写入
        $('#tb_bs, select').not('#dr_type').change(example);
        getDetail();
    </script>
</body>
</html>
