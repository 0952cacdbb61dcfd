<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="main.aspx.cs" Inherits="进销存高级版.main" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>进销存管理系统</title>
    <link rel="stylesheet" type="text/css" href="css/style.css" />
    <script type="text/javascript" src="js/jquery.js"></script>
    <script type="text/javascript" src="js/common.js"></script>
</head>
<body class="main">
    <form id="form1" runat="server" onsubmit="return false;">
    <div id="head">
        <span class="title" id="title"><asp:Literal ID="l_title" runat="server"></asp:Literal></span>
        <span class="user">当前用户：<b id="user"><asp:Literal ID="l_user_msg" runat="server"></asp:Literal></b>
            <a href="javascript:void(0)" onclick="Dialog.open('system/editPwd.aspx','修改密码',420,260)">修改密码</a>
            <a href="default.aspx?type=logout" target="_top">退出</a></span>
    </div>
    <div id="notice"><marquee scrollamount="3"><asp:Literal ID="l_post1" runat="server"></asp:Literal></marquee></div>
    <iframe id="content" name="content" src="desk.aspx" frameborder="0"></iframe>
    <div id="menu">
        <h3>采购管理</h3>
        <ul>
            <li><a href="buy/buy.aspx" target="content">采购入库</a></li>
            <li><a href="sell/backfactory.aspx" target="content">采购退货</a></li>
        </ul>
        <h3>销售管理</h3>
        <ul>
            <li><a href="sell/sell.aspx" target="content">销售单</a></li>
            <li><a href="buy/sellback1.aspx" target="content">销售退货</a></li>
            <li><a href="javascript:void(0)" onclick="openPos()">POS收银台</a></li>
            <li><a href="sell/pos1.aspx" target="content">POS销售单</a></li>
            <li><a href="sell/posm.aspx" target="content">POS终端</a></li>
        </ul>
        <h3>库存管理</h3>
        <ul>
            <li><a href="stock/stock.aspx" target="content">库存查询</a></li>
            <li><a href="stock/addflitting.aspx" target="content">调拨开单</a></li>
            <li><a href="stock/flitting.aspx" target="content">调拨查询</a></li>
            <li><a href="stock/flittingwarn.aspx" target="content">库存报警</a></li>
        </ul>
        <h3>基础资料</h3>
        <ul>
            <li><a href="product/productBase.aspx" target="content">商品资料</a></li>
            <li><a href="system/productClass.aspx" target="content">商品类别</a></li>
            <li><a href="system/addunit.aspx" target="content">计量单位</a></li>
            <li><a href="Base/supplier.aspx" target="content">往来单位</a></li>
            <li><a href="system/supplierclass.aspx" target="content">往来单位类别</a></li>
            <li><a href="system/depot.aspx" target="content">仓库管理</a></li>
            <li><a href="system/depotClass.aspx" target="content">仓库类别</a></li>
        </ul>
        <h3>财务管理</h3>
        <ul>
            <li><a href="account/account.aspx" target="content">账务管理</a></li>
            <li><a href="account/accountClass.aspx" target="content">账务类别</a></li>
            <li><a href="account/collect.aspx" target="content">应收款</a></li>
        </ul>
        <h3>报表</h3>
        <ul>
            <li><a href="reports/operate_day.aspx" target="content">经营日报</a></li>
            <li><a href="reports/template.aspx" target="content">打印模板</a></li>
        </ul>
        <h3>系统设置</h3>
        <ul>
            <li><a href="system/users.aspx" target="content">员工管理</a></li>
            <li><a href="system/department.aspx" target="content">部门管理</a></li>
            <li><a href="system/powerGroup.aspx" target="content">权限组管理</a></li>
            <li><a href="javascript:void(0)" onclick="Dialog.open('system/config.aspx','系统参数设置',560,420)">系统参数设置</a></li>
            <li><a href="javascript:void(0)" onclick="Dialog.open('system/post1.aspx','滚动公告',520,300)">滚动公告</a></li>
            <li><a href="javascript:void(0)" onclick="Dialog.open('system/listSet.aspx','单据编号设置',560,380)">单据编号设置</a></li>
            <li><a href="javascript:void(0)" onclick="Dialog.open('system/editPwd.aspx','修改密码',420,260)">修改密码</a></li>
            <li><a href="javascript:void(0)" onclick="clearDataBase()">清空数据库</a></li>
        </ul>
    </div>
    <div id="foot"><asp:Literal ID="ll" runat="server"></asp:Literal></div>
    </form>
    <script type="text/javascript">
        document.title = $.trim($('#title').text()) || document.title;
        function openPos() {
            window.open('sell/pos.aspx', 'pos', 'width=1024,height=700,resizable=yes,scrollbars=yes');
        }
        // runs sql/<type>.sql; business: empties slips, POS sales, transfers, stock, accounts, price history and the log
        function clearDataBase() {
            var type = prompt('清空数据库：要执行的脚本（business 为业务数据，保留设置、员工、权限、基础资料、打印模板）', 'business');
            var pwd = type && prompt('请输入清空数据库的密码');
            if (pwd && confirm('清空后数据不能恢复，确定要清空吗？')) { runScript('plugins/clearDataBase.aspx', { type: type, pwd: pwd }); }
        }
        $('#menu h3').click(function () { $(this).next('ul').toggle(); });
        $('#menu a[target=content]').click(function () { $('#menu a').removeClass('on'); $(this).addClass('on'); });
        // keeps the session while the frame stays open
        setInterval(function () { $.ajax({ url: 'main.aspx', data: { type: 'keepConnection' }, cache: false, dataType: 'text' }); }, 5 * 60 * 1000);
    </script>
    <script type="text/javascript"><asp:Literal ID="l_post2" runat="server"></asp:Literal></script>
</body>
</html>
