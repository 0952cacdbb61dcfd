<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>往来单位</title>
    <link rel="stylesheet" type="text/css" href="../css/style.css" />
    <script type="text/javascript" src="../js/jquery.js"></script>
    <script type="text/javascript" src="../js/common.js"></script>
</head>
<body>
    <div class="toolbar">
        <select id="root" onchange="List.query('id', this.value)"><option value="-1">客户</option><option value="-2">供应商</option></select>
        <input type="button" class="button" value="修改" onclick="editChecked('editSupplier.aspx?id=', '修改往来单位', 660, 520)" />
        <input type="button" class="button" value="导出Excel" onclick="exportChecked('../plugins/supplier2Excel.aspx')" />
        <input type="button" class="button" value="刷新" onclick="refresh()" />
    </div>
    <table id="list" class="list"></table>
    <div id="pager" class="pager"></div>
    <script type="text/javascript">
        // the rows of the customer/supplier picker; its first cell is the id, which each row's tick box carries
        List.cond = { whereName: 'id', where: '-1' };
        List.init({
            url: '../plugins/supplierList.aspx', select: false,
            loaded: function () {
                $('#list tr:first').prepend('<th class="thleft" style="width: 1%"><input type="checkbox" onclick="allchecked(this)" /></th>');
                $('#list tr.overRow').each(function () {
                    $(this).prepend('<td><input type="checkbox" class="checkbox" dataID="' + $(this).children().first().text() + '" /></td>');
                });
            }
        });
    </script>
</body>
</html>
