<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="pos.aspx.cs" Inherits="进销存高级版.sell.pos" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>POS收银台</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
    <style type="text/css">
        #mask { display: none; z-index: 500; }
        .posBox { display: none; z-index: 501; min-width: 320px; transform: translate(-50%, -50%); }
        .posBox td { padding: 4px 8px; }
        #lockBox { z-index: 502; }
        #codeInput { width: 260px; font-size: 18px; }
        .posTotal { font-size: 20px; text-align: right; margin-top: 8px; }
        .posTotal b, #payTotal, #change { color: #c00; }
        #posTable tr.on td, #multiTable tr.TrSelect td { background: #fff7d6; }
        #multiTable tr { cursor: pointer; }
    </style>
    <script type="text/javascript">
        // the till: the replies of pos.aspx?type=login|getProduct|lock|unlock|pay are script calling these
        function cfg(name) { return $('#config').attr(name) || 'null'; }
        function num(v) { return parseFloat(v) || 0; }
        function cell(tr, i) { return $.trim(tr.children().eq(i).text().replace(/\u00a0/g, '')); }
        function showMask() { $('#mask').show(); }
        function hideMask() { if (!$('#lockBox').is(':visible')) { $('#mask').hide(); } }
        function total() {
            var rows = $('#posTable tbody tr'), count = 0, money = 0;
            rows.each(function () {
                var tr = $(this), q = num(cell(tr, 6)), m = num(cell(tr, 5)) * q;
                tr.children().eq(7).text(m.toFixed(2));
                count += q; money += m;
            });
            if (!rows.filter('.on').length) { rows.last().addClass('on'); }
            $('#totalCount').text(count);
            $('#totalMoney').text(money.toFixed(2));
        }
        function login() {
            runScript('pos.aspx', { type: 'login', code: encodeURIComponent($('#loginCode').val()), pwd: encodeURIComponent($('#loginPwd').val()) });
        }
        function scan() {
            var code = $.trim($('#codeInput').val());
            if (!code) { return; }
            $('#multiTable tbody').empty();
            $('#posTable tr.on').removeClass('on'); // the row the reply adds becomes the current one
            runScript('pos.aspx', { type: 'getProduct', code: code });
        }
        // several units share the barcode: arrows and Enter (or a click) choose one, Esc gives up
        function multiHotKeys() { $('#multiTable tbody tr').click(function () { choose($(this)); }); }
        function closeMulti() { $('#multiProduct').hide(); hideMask(); $('#codeInput').select(); }
        function choose(tr) {
            var td = $.map(['', '条形码', '商品名称', '单位', '规格', '零售价'], function (a) { return '<td>' + (a ? $('<i>').text(tr.attr(a)).html() : '') + '</td>'; });
            $('#posTable tbody').append('<tr data="' + tr.attr('data') + '" data1="' + tr.attr('data1') + '">' + td.join('') +
                '<td class="_count">1</td><td></td></tr>');
            $('#multiProduct').hide(); hideMask();
            $('#codeInput').val('').focus();
            select($('#posTable tbody tr').last());
        }
        function current() { var tr = $('#posTable tbody tr.on'); return tr.length ? tr : $('#posTable tbody tr').last(); }
        function select(tr) { $('#posTable tbody tr').removeClass('on'); tr.addClass('on'); total(); }
        function setCount() {
            var tr = current(), q;
            if (!tr.length) { return; }
            q = prompt('数量', cell(tr, 6));
            if (q !== null && num(q) > 0) { tr.children('._count').text(num(q)); total(); }
            $('#codeInput').focus();
        }
        function removeRow() {
            var tr = current();
            if (tr.length && confirm('删除 ' + cell(tr, 2) + ' ？')) { tr.remove(); total(); }
            $('#codeInput').focus();
        }
        function lockTill() {
            var pwd = prompt('锁定密码');
            if (pwd) { runScript('pos.aspx', { type: 'lock', pwd: pwd }); }
        }
        function locked() { $(function () { showMask(); $('#lockBox').show(); $('#unlockPwd').val('').focus(); }); }
        function unlock() { runScript('pos.aspx', { type: 'unlock', pwd: $('#unlockPwd').val() }); $('#unlockPwd').val(''); }
        function unlocked() {
            $('#lockBox').hide();
            if ($('#login').is(':visible')) { $('#loginCode').focus(); } else { hideMask(); $('#codeInput').focus(); }
        }
        // pay: the cash given may be more than is due; the bank card pays the rest
        function showAccounts() {
            if (!$('#posTable tbody tr').length) { Dialog.alert('还没有商品'); return; }
            $('#payTotal').text($('#totalMoney').text());
            $('#bankInput').val(0);
            $('#cashInput').val($('#totalMoney').text());
            change();
            showMask(); $('#accounts').show(); $('#cashInput').select();
        }
        function hideAccounts() { $('#accounts').hide(); hideMask(); }
        function change() { $('#change').text((num($('#cashInput').val()) + num($('#bankInput').val()) - num($('#totalMoney').text())).toFixed(2)); }
        function pay() {
            var sum = num($('#totalMoney').text()), bank = num($('#bankInput').val()), cash = num($('#cashInput').val());
            var again = function () { $('#cashInput').select(); };
            if (bank < 0 || cash < 0 || bank > sum) { Dialog.alert('银行卡支付不能大于应收金额', again); return; }
            if (cash + bank < sum - 0.005) { Dialog.alert('支付金额不足', again); return; }
            cash = (sum - bank).toFixed(2);
            var head = [sum.toFixed(2), 1, cfg('仓库'), 'null', cfg('业务员'), cfg('银行'), cfg('现金'), bank, cash, cfg('posID'), $('#config').attr('审核') || 'false'];
            var items = $('#posTable tbody tr').map(function () {
                var tr = $(this);
                return [tr.attr('data'), tr.attr('data1'), cell(tr, 1), cell(tr, 2), cell(tr, 3), cell(tr, 4), cell(tr, 5), cell(tr, 6)].join('θ');
            }).get();
            runScript('pos.aspx', { type: 'pay', addstr: encodeURIComponent(head.join('θ') + 'Φ' + items.join('τ')) });
        }
        function done() {
            $('#doneMsgBox').hide();
            if ($('#successMsg').text().indexOf('成功') >= 0) {
                if ($('#config').attr('打印') === '1') { window.print(); }
                $('#posTable tbody').empty(); total();
            }
            $('#codeInput').focus();
        }
        $(document).keydown(function (e) {
            var k = e.keyCode, rows, i;
            if ($('#multiProduct').is(':visible')) {
                rows = $('#multiTable tbody tr'); i = rows.index(rows.filter('.TrSelect'));
                if (k === 38 || k === 40) { rows.removeClass('TrSelect').eq((i + (k === 40 ? 1 : rows.length - 1)) % rows.length).addClass('TrSelect'); }
                else if (k === 13) { choose(rows.eq(Math.max(i, 0))); }
                else if (k === 27) { closeMulti(); }
                else { return; }
                return false;
            }
            if ($('#accounts').is(':visible')) { if (k === 27) { hideAccounts(); $('#codeInput').focus(); return false; } return; }
            if ($('#doneMsgBox').is(':visible')) { if (k === 13 || k === 27) { done(); return false; } return; }
            if ($('#mask').is(':visible')) { return; }
            if (k === 113) { setCount(); } else if (k === 119) { showAccounts(); } else if (k === 120) { lockTill(); }
            else if (k === 46 && !$('#codeInput').val()) { removeRow(); } else { return; }
            return false;
        });
        $(function () {
            $('#codeInput').keydown(function (e) { if (e.keyCode === 13) { scan(); return false; } })
                .focus(function () { if ($('#lockBox').is(':visible')) { setTimeout(function () { $('#unlockPwd').focus(); }, 0); } });
            $('#loginPwd').keydown(function (e) { if (e.keyCode === 13) { login(); return false; } });
            $('#unlockPwd').keydown(function (e) { if (e.keyCode === 13) { unlock(); return false; } });
            $('#cashInput,#bankInput').on('keyup change', change).keydown(function (e) { if (e.keyCode === 13) { pay(); return false; } });
            $('#posTable').on('click', 'tbody tr', function () { select($(this)); });
            showMask(); $('#login').show(); $('#loginCode').focus(); // a terminal logged in earlier in this session: the script the server adds logs it in again
        });
    </script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="return false;">
    <div id="config"></div>
    <h1>POS收银台</h1>
    <div class="toolbar">
        条形码 <input type="text" id="codeInput" autocomplete="off" />
        <input type="button" class="button" value="数量(F2)" onclick="setCount()" />
        <input type="button" class="button" value="删除(Del)" onclick="removeRow()" />
        <input type="button" class="button" value="结账(F8)" onclick="showAccounts()" />
        <input type="button" class="button" value="锁定(F9)" onclick="lockTill()" />
    </div>
    <table id="posTable" class="list">
        <thead><tr><th style="width:1%"></th><th>条形码</th><th>商品名称</th><th>单位</th><th>规格</th><th>单价</th><th>数量</th><th>金额</th></tr></thead>
        <tbody></tbody>
    </table>
    <div class="posTotal">共 <b id="totalCount">0</b> 件　应收 <b id="totalMoney">0.00</b> 元</div>

    <div id="mask" class="dlgMask"></div>
    <div id="login" class="dlgBox posBox"><div class="dlgTitle">POS终端登录</div>
        <table><tr><td>编码</td><td><input type="text" id="loginCode" /></td></tr>
            <tr><td>密码</td><td><input type="password" id="loginPwd" /></td></tr>
            <tr><td></td><td><input type="button" class="button" value="登录" onclick="login()" /></td></tr></table></div>
    <div id="multiProduct" class="dlgBox posBox"><div class="dlgTitle">选择商品（↑↓ 回车选择，Esc 取消）</div>
        <table id="multiTable" class="list"><thead><tr><th>商品名称</th><th>单位</th><th>单价</th></tr></thead><tbody></tbody></table></div>
    <div id="accounts" class="dlgBox posBox"><div class="dlgTitle">结账</div>
        <table><tr><td>应收</td><td><b id="payTotal"></b></td></tr>
            <tr><td>现金</td><td><input type="text" id="cashInput" /></td></tr>
            <tr><td>银行卡</td><td><input type="text" id="bankInput" /></td></tr>
            <tr><td>找零</td><td><b id="change"></b></td></tr>
            <tr><td></td><td><input type="button" class="button" value="确定" onclick="pay()" />
                <input type="button" class="button" value="取消" onclick="hideAccounts()" /></td></tr></table></div>
    <div id="doneMsgBox" class="dlgBox posBox"><div class="dlgMsg" id="successMsg"></div>
        <div class="dlgFoot"><input type="button" class="button" id="doneButton" value="确定" onclick="done()" /></div></div>
    <div id="lockBox" class="dlgBox posBox"><div class="dlgTitle">收银台已锁定</div>
        <table><tr><td>密码</td><td><input type="password" id="unlockPwd" /></td></tr>
            <tr><td></td><td><input type="button" class="button" value="解锁" onclick="unlock()" /></td></tr></table></div>
    </form>
</body>
</html>
