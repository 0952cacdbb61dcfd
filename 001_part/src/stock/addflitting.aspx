<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="addflitting.aspx.cs" Inherits="进销存高级版.stock.addflitting" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>调拨开单</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
    <script type="text/javascript" src="../js/lodop.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="return false;">
    <% var user = Session["login"] as 进销存高级版.LoginUser; %>
    <h1>调拨开单</h1>
    <table>
        <tr><td>单号</td><td><input type="text" id="listNum" disabled="disabled" placeholder="自动生成" />
                <label><input type="checkbox" id="budan" onclick="$('#listNum').prop('disabled', !this.checked)" />补单</label></td>
            <td>制单日期</td><td><input type="date" id="date" /></td>
            <td>制单人</td><td><input type="text" readonly="readonly" value="<%= user == null ? "" : HttpUtility.HtmlEncode(user.Username) %>" />
                <input type="hidden" id="makerID" value="<%= user == null ? "" : HttpUtility.HtmlEncode(user.UserID) %>" /></td></tr>
        <tr><td>调出仓库</td><td><input type="text" id="tb_out" readonly="readonly" onclick="pickDepot('tb_out')" /><input type="hidden" id="tb_outID" /></td>
            <td>调入仓库</td><td><input type="text" id="tb_in" readonly="readonly" onclick="pickDepot('tb_in')" /><input type="hidden" id="tb_inID" /></td>
            <td>业务员</td><td><input type="text" id="tb_user" readonly="readonly" onclick="pickUser()" /><input type="hidden" id="userID" /></td></tr>
        <tr><td>备注</td><td colspan="5"><input type="text" id="remarks" size="60" /></td></tr>
    </table>
    <div class="toolbar">
        <input type="button" class="button" value="选择商品" onclick="pickProduct()" />
        <input type="button" class="button" value="保存" onclick="save()" />
    </div>
    <table id="detail" class="list">
        <tr><th></th><th>编码</th><th>条形码</th><th>商品名称</th><th>单位</th><th>规格</th><th>原成本价</th><th>调拨单价</th><th>数量</th><th>金额</th><th>备注</th></tr>
        <tr class="getDetail"><td colspan="8">合计</td><td id="sumCount"></td><td id="sumMoney"></td><td></td></tr>
    </table>
    </form>
    <script type="text/javascript">
        $('#date').val(new Date().toISOString().substring(0, 10));
        var depotFor = '';
        function pickDepot(id) { depotFor = id; Dialog.open('../plugins/depotList.aspx?frames=' + window.name + '&depot=' + id, '选择仓库', 600, 420); }
        function returnDepot(id) { $('#' + depotFor + 'ID').val(id); }
        function pickUser() { Dialog.open('../plugins/usersList.aspx?frames=' + window.name, '选择业务员', 600, 420); }
        function returnUsers(id, name) { $('#userID').val(id); $('#tb_user').val(name); }
        function pickProduct() { Dialog.open('../plugins/productBaseList.aspx?frames=' + window.name, '选择商品', 780, 480); }
        // the picked units come back as "1,2,3"; their rows are added with the cost in the source depot
        function returnProduct(ids) { runScript('addflitting.aspx', { type: 'loadproduct', productID: ids, depot: $('#tb_outID').val() }); }
        function deleteDetail(img) { $(img).closest('tr').remove(); replaceSelect(); }
        // another unit: its codes and size, and the cost of one such unit
        function unitSet(sel) {
            var o = $(sel.options[sel.selectedIndex]), r = $(sel).closest('tr'), c = r.children(), m = r.find('._money1');
            c.eq(1).text(o.attr('编码') || ''); c.eq(2).text(o.attr('条形码') || ''); r.find('._standard').val(o.attr('规格') || '');
            var cost = (parseFloat(m.attr('data')) * parseFloat(sel.value)).toFixed(2);
            m.text(cost); r.find('._money2').val(cost);
        }
        function unitChange(sel) { unitSet(sel); replaceSelect(); }
        // new rows show the unit that was picked; then the amount of each row and the totals
        function replaceSelect() {
            $('#detail tr.listDetail:not(.ready)').addClass('ready').each(function () {
                var sel = $(this).find('select')[0], code = $(this).children().eq(1).text();
                $.each(sel.options, function (i) { if ($(this).attr('编码') === code) { sel.selectedIndex = i; } });
                unitSet(sel);
            });
            var n = 0, s = 0;
            $('#detail tr.listDetail').each(function () {
                var r = $(this), q = parseFloat(r.find('._count').val()) || 0, a = q * (parseFloat(r.find('._money2').val()) || 0);
                r.find('._quantity').text(a.toFixed(2)); n += q; s += a;
            });
            $('#sumCount').text(n); $('#sumMoney').text(s.toFixed(2));
        }
        $(document).on('keyup change', '#detail input._float', replaceSelect);
        function save() {
            var rows = $('#detail tr.listDetail');
            if (!rows.length) { Dialog.alert('请先选择商品!'); return; }
            var no = $.trim($('#listNum').val());
            var head = [no, $('#date').val(), no, $('#budan').prop('checked'), $('#makerID').val(), $('#userID').val(), $('#tb_outID').val(), $('#tb_inID').val(), $('#remarks').val()];
            var body = rows.map(function () {
                var r = $(this), c = r.children();
                return [c.eq(1).text(), c.eq(2).text(), r.find('.cutLen').text(), r.find('select').val(), r.find('._standard').val(), r.find('._money1').text(),
                    r.find('._money2').val(), r.find('._count').val(), r.find('._quantity').text(), r.find('._remarks').val(), r.attr('dataID')].join('θ');
            }).get();
            // the page decodes addStr once more after the query string: encoded twice
            runScript('addflitting.aspx', { type: 'add', addStr: encodeURIComponent(head.join('θ') + 'Φ' + body.join('τ')) });
        }
    </script>
</body>
</html>
