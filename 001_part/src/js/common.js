/*
 * common.js: the client script every page loads after jQuery 1.8.3:
 *   <link rel="stylesheet" type="text/css" href="../css/style.css" />
 *   <script type="text/javascript" src="../js/jquery.js"></script>
 *   <script type="text/javascript" src="../js/common.js"></script>
 *
 * Dialogs (they live in the top window; every page's Dialog forwards there):
 *   Dialog.alert(html[, onOK])      message box; html is rendered (e.g. "<br />")
 *   Dialog.open(url, title, w, h)   a page in a dialog frame; a relative url is taken from the calling page;
 *                                   returns the frame's name (window.top.frames[name] is its window)
 *   Dialog.close()                  closes the uppermost dialog; does nothing when none is open
 *   var d = new Dialog(); d.OKEvent = fn; d.alert(html);   (or d.URL/Title/Width/Height, then d.show())
 *   frames_refresh()                calls refresh() in the content frame and in every open dialog frame
 *   showPost(html)                  notice box in the top window's corner
 *   shenhenow(id)                   approves account entry id (account/account.aspx?type=shenhe)
 *   Frames: main.aspx's content frame is window.top.frames[0], named "content"; a dialog frame is named by what
 *   Dialog.open returned, so a picker opened with ?frames=' + window.name hands its rows back through
 *   window.top.frames[name]. ROOT is the web root's address (ends with "/").
 *
 * Helpers:
 *   allchecked(box)       ticks/unticks every .checkbox in box's table
 *   checkedIds()          "1,2,3": the dataID of every ticked .checkbox
 *   runScript(url, data)  GET url with data and run the reply as script (cache off)
 *   deleteChecked()       confirm, then ?type=delete&deleteID=<checkedIds>
 *   copyChecked()         ?type=copy&copyID=<checkedIds>
 *   exportChecked(url)    opens url + "id=<checkedIds>" (Excel download)
 *   editChecked(url, title, w, h)   opens url + the one ticked id in a dialog (a list's 修改 button)
 *   addTicks()            a tick box before each detail button of the rows (List.init's loaded, for the export)
 *
 * List pages: the markup
 *   <select id="whereName"></select> <input type="text" id="where" />
 *   <input type="button" class="button" value="查询" onclick="doSearch()" />
 *   <input type="date" id="startDate" /> <input type="date" id="endDate" />   (only where the page filters dates)
 *   <select id="dateType"><option value="制单时间">制单时间</option></select>  (only where the page reads dateType)
 *   <table id="list" class="list"></table>   (the reply's header row and rows go into its tbody)
 *   <div id="pager" class="pager"></div>
 * and one call:  List.init({ ...options... });
 *   url       the page answering ?type=refresh (default: this page)
 *   table     '#list'     pager  '#pager'   (a reply without <RecordCount> hides the pager)
 *   pageSize  15          used when the page-size select is off; pageSizes: true loads plugins/getPagesSize.aspx
 *   select    true: fill #whereName from ?type=getSelect; 'tableName': from plugins/getSelect.aspx; false: leave it
 *   detail    'detail'    the ?type= that img.Imgdetail[dataID] rows load (collect.aspx: 'loadDetail1')
 *   print     page goprint(no) opens with ?listNum=no, e.g. '../reports/sell.aspx'
 *   data      extra query keys: an object or a function returning one
 *   loaded    function(rowsHtml, recordCount) after each fill
 *   auto      true: load at once
 * refresh() then GETs ?type=refresh&where=&whereName=&pagesize=&page=&startDate=&endDate=&dateType= (+data),
 * splits the reply at <RecordCount>, fills the table and the pager.
 *   doSearch()               takes #whereName/#where (Enter in #where too), goes to page 1
 *   treeSelect(id)           tree nodes: whereName=id, where=id (a page may redefine it)
 *   List.query(name, value)  any other filter (e.g. List.query('状态', 0)); List.go(page)
 *   shenhe(id) zuofei(id) hongchong(id): confirm, ?type=shenhe|zuofei|hongchong&id=, run the reply
 *   goprint(no)              opens the print page in a dialog
 */
(function (W, $) {
    var doc = W.document;
    var scripts = doc.getElementsByTagName('script');
    var ROOT = (scripts[scripts.length - 1].src || '').replace(/js\/common\.js.*$/i, '');
    W.ROOT = ROOT;

    var host = null; // the window holding the dialogs
    try { if (W.top !== W && W.top.Dialog && W.top.Dialog.isHost) { host = W.top; } } catch (e) { host = null; }

    function isPage(text) { return /<html[\s>]|<!DOCTYPE/i.test(text); }
    // A full page came back where a fragment or a script was expected (not logged in, no permission):
    // run the scripts the server registered in it (they all go through window.top).
    function runPageScripts(text) {
        var re = /<script[^>]*>([\s\S]*?)<\/script>/gi, m;
        while ((m = re.exec(text))) {
            if (m[1].indexOf('window.top.') >= 0) {
                $.globalEval(m[1].replace(/^\s*(<!--|\/\/<!\[CDATA\[)/, '').replace(/(\/\/\s*-->|\/\/\]\]>)\s*$/, ''));
            }
        }
    }
    function runScript(url, data) {
        return $.ajax({
            type: 'GET', url: url, data: data, cache: false, dataType: 'script',
            converters: { 'text script': function (t) { if (isPage(t)) { runPageScripts(t); } else { $.globalEval(t); } return t; } }
        });
    }
    W.runScript = runScript;

    $(doc).ajaxError(function (e, xhr, s, err) {
        if (xhr.status === 0 || err === 'abort') { return; }
        W.Dialog.alert('请求出错：' + (xhr.status || '') + ' ' + (err || ''));
    });

    if (host) {
        // ---- a page inside the top window: forward to it ----
        var base = function () { return W.location.href; };
        W.Dialog = function () { var d = new host.Dialog(); d.base = base(); return d; };
        W.Dialog.alert = function (m, f) { return host.Dialog.alert(m, f); };
        W.Dialog.close = function () { return host.Dialog.close(); };
        W.Dialog.open = function (u, t, w, h) { return host.Dialog.open(u, t, w, h, base()); };
        W.frames_refresh = function () { host.frames_refresh(); };
        W.showPost = function (s) { host.showPost(s); };
    } else {
        // ---- the top window: the dialogs themselves ----
        var stack = [], seq = 0;
        var ready = function (fn) { if (doc.body) { fn(); } else { $(fn); } };
        var place = function (box) {
            var vh = $(W).height();
            box.css({ marginLeft: -Math.round(box.outerWidth() / 2), marginTop: -Math.round(Math.min(box.outerHeight(), vh) / 2) });
        };
        var layer = function (html) {
            var z = 1000 + stack.length * 2;
            var d = {};
            d.mask = $('<div class="dlgMask"></div>').css('z-index', z).appendTo(doc.body);
            d.box = $('<div class="dlgBox"></div>').css('z-index', z + 1).html(html).appendTo(doc.body);
            stack.push(d);
            return d;
        };
        var shut = function (d) {
            var i = $.inArray(d, stack);
            if (i < 0) { return; }
            stack.splice(i, 1);
            d.box.hide(); d.mask.hide();
            // removed a moment later, so a script in the closing frame can finish
            setTimeout(function () { d.box.remove(); d.mask.remove(); }, 50);
        };
        var abs = function (u, b) {
            try { return b ? new URL(u, b).href : u; } catch (e) { return u; }
        };
        W.Dialog = function () { this.Title = ''; this.URL = ''; this.Width = 600; this.Height = 400; this.OKEvent = null; };
        W.Dialog.isHost = true;
        W.Dialog.prototype.alert = function (m) { W.Dialog.alert(m, this.OKEvent); };
        W.Dialog.prototype.show = function () { this.name = W.Dialog.open(this.URL, this.Title, this.Width, this.Height, this.base); };
        W.Dialog.prototype.close = function () { W.Dialog.close(); };
        W.Dialog.alert = function (msg, onOK) {
            ready(function () {
                var d = layer('<div class="dlgTitle"><span>提示</span></div><div class="dlgMsg"></div>' +
                    '<div class="dlgFoot"><input type="button" class="button dlgOK" value="确定" /></div>');
                d.box.addClass('dlgAlert').find('.dlgMsg').html(String(msg));
                d.box.find('.dlgOK').click(function () { shut(d); if (typeof onOK === 'function') { onOK(); } }).focus();
                place(d.box);
            });
        };
        W.Dialog.open = function (url, title, w, h, b) {
            if (typeof url === 'object') { title = url.Title; w = url.Width; h = url.Height; url = url.URL; }
            var name = 'dialog' + (++seq);
            ready(function () {
                var d = layer('<div class="dlgTitle"><span></span><a class="dlgX" href="javascript:void(0)" title="关闭">×</a></div>' +
                    '<iframe name="' + name + '" frameborder="0"></iframe>');
                d.name = name;
                d.box.find('.dlgTitle span').text(title || '');
                d.box.find('.dlgX').click(function () { shut(d); });
                d.box.find('iframe').css({ width: w || 600, height: h || 400 }).attr('src', abs(url, b));
                place(d.box);
            });
            return name;
        };
        W.Dialog.close = function () { if (stack.length) { shut(stack[stack.length - 1]); } };

        W.frames_refresh = function () {
            var wins = [];
            if (W.frames.length) { wins.push(W.frames[0]); } // the content frame is the first frame
            $.each(stack, function () { if (this.name && W.frames[this.name]) { wins.push(W.frames[this.name]); } });
            $.each(wins, function (i, w) { try { if (typeof w.refresh === 'function') { w.refresh(); } } catch (e) { } });
        };
        W.showPost = function (html) {
            ready(function () {
                var p = $('<div class="postBox"><div class="dlgTitle"><span>公告</span>' +
                    '<a class="dlgX" href="javascript:void(0)" title="关闭">×</a></div><div class="postBody"></div></div>').appendTo(doc.body);
                p.find('.postBody').html(String(html));
                p.find('.dlgX').click(function () { p.remove(); });
            });
        };
        W.shenhenow = function (id) {
            W.Dialog.close();
            runScript(ROOT + 'account/account.aspx', { type: 'shenhe', id: id });
        };
    }

    // ---- ticked rows ----
    W.allchecked = function (box) {
        $(box).closest('table').find('input.checkbox').not(box).not(':disabled').prop('checked', box.checked);
    };
    W.checkedIds = function () {
        var ids = [];
        $('input.checkbox:checked').each(function () { var v = $(this).attr('dataID'); if (v) { ids.push(v); } });
        return ids.join(',');
    };
    var pageUrl = function () { return (L.o && L.o.url) || W.location.pathname.split('/').pop(); };
    var withChecked = function (what, fn) {
        var ids = W.checkedIds();
        if (!ids) { W.Dialog.alert('请先勾选要' + what + '的数据!'); return; }
        fn(ids);
    };
    W.deleteChecked = function () {
        withChecked('删除', function (ids) {
            if (confirm('确定要删除勾选的 ' + ids.split(',').length + ' 条数据吗？')) { runScript(pageUrl(), { type: 'delete', deleteID: ids }); }
        });
    };
    W.copyChecked = function () {
        withChecked('复制', function (ids) { runScript(pageUrl(), { type: 'copy', copyID: ids }); });
    };
    W.exportChecked = function (url) {
        withChecked('导出', function (ids) { W.location.href = url + (url.indexOf('?') < 0 ? '?' : '&') + 'id=' + ids; });
    };
    W.editChecked = function (url, title, w, h) {
        var id = W.checkedIds();
        if (!/^\d+$/.test(id)) { W.Dialog.alert('请勾选一条要修改的数据!'); return; }
        W.Dialog.open(url + id, title, w, h);
    };
    W.addTicks = function () {
        $('#list img.Imgdetail').each(function () { $(this).before('<input type="checkbox" class="checkbox" dataID="' + $(this).attr('dataID') + '" /> '); });
    };

    // ---- list pages ----
    var L = W.List = {
        o: null, page: 1, pages: 1, count: 0, size: 0,
        cond: { whereName: '', where: '' },
        init: function (opts) {
            var o = L.o = $.extend({
                url: W.location.pathname.split('/').pop(), table: '#list', pager: '#pager', pageSize: 15,
                pageSizes: true, select: true, detail: 'detail', print: '', data: null, loaded: null, auto: true
            }, opts);
            $(function () {
                var pg = $(o.pager);
                pg.html('<span class="pgInfo"></span> ' +
                    '<a href="javascript:void(0)" onclick="List.go(1)">首页</a> ' +
                    '<a href="javascript:void(0)" onclick="List.go(List.page-1)">上一页</a> ' +
                    '<a href="javascript:void(0)" onclick="List.go(List.page+1)">下一页</a> ' +
                    '<a href="javascript:void(0)" onclick="List.go(List.pages)">尾页</a> ' +
                    '转到 <input type="text" class="pgGo" size="3" /> 页 ' +
                    '<span class="pgSize"></span>').hide();
                pg.find('.pgGo').keydown(function (e) { if (e.keyCode === 13) { L.go(parseInt(this.value, 10) || 1); return false; } });
                $('#where').keydown(function (e) { if (e.keyCode === 13) { W.doSearch(); return false; } });
                if (o.select && $('#whereName').length && !$('#whereName option').length) { W.getSelect(); }
                var go = function () { if (o.auto) { L.load(); } };
                if (o.pageSizes) {
                    $.ajax({
                        url: ROOT + 'plugins/getPagesSize.aspx', cache: false, dataType: 'text',
                        success: function (h) { if (!isPage(h)) { pg.find('.pgSize').html('每页 ' + h + ' 条'); } },
                        complete: go
                    });
                } else { go(); }
            });
        },
        load: function () {
            var o = L.o, size = parseInt($('#pageSize').val(), 10) || o.pageSize;
            if (L.size && size !== L.size) { L.page = 1; }
            L.size = size;
            var q = {
                type: 'refresh', where: L.cond.where, whereName: L.cond.whereName, pagesize: size, page: L.page,
                startDate: $('#startDate').val() || '', endDate: $('#endDate').val() || '', dateType: $('#dateType').val() || ''
            };
            $.extend(q, typeof o.data === 'function' ? o.data() : o.data);
            $.ajax({ url: o.url, data: q, cache: false, dataType: 'text', success: L.fill });
        },
        fill: function (text) {
            var o = L.o;
            if (isPage(text)) { runPageScripts(text); return; }
            var i = text.indexOf('<RecordCount>');
            var rows = i < 0 ? text : text.substring(0, i);
            var t = $(o.table), body = t.children('tbody');
            if (!body.length) { body = $('<tbody></tbody>').appendTo(t); }
            body.html(rows);
            body.find('[tip]').each(function () { this.title = $(this).attr('tip'); });
            var pg = $(o.pager);
            if (i < 0) { pg.hide(); } else {
                L.count = parseInt(text.substring(i + 13), 10) || 0;
                L.pages = Math.max(1, Math.ceil(L.count / L.size));
                if (L.page > L.pages) { L.go(L.pages); return; }
                pg.find('.pgInfo').text('共 ' + L.count + ' 条，第 ' + L.page + '/' + L.pages + ' 页');
                pg.show();
            }
            if (o.loaded) { o.loaded(rows, i < 0 ? -1 : L.count); }
        },
        go: function (p) { L.page = Math.max(1, Math.min(p, L.pages)); L.load(); },
        query: function (name, value) { L.cond = { whereName: name, where: String(value) }; L.page = 1; L.load(); }
    };
    W.refresh = function () { if (L.o) { L.load(); } else if (!host && W.frames.length) { W.frames_refresh(); } };
    W.doSearch = function () { L.query($('#whereName').val() || '', $.trim($('#where').val() || '')); };
    W.treeSelect = function (id) { L.query('id', id); };
    W.getSelect = function () {
        var o = L.o || {}, t = typeof o.select === 'string';
        $.ajax({
            url: t ? ROOT + 'plugins/getSelect.aspx' : pageUrl(), data: t ? { tableName: o.select } : { type: 'getSelect' },
            cache: false, dataType: 'text',
            success: function (h) { if (!isPage(h)) { $('#whereName').html(h); } }
        });
    };

    // ---- row buttons ----
    var act = function (type, id, ask) { if (!ask || confirm(ask)) { runScript(pageUrl(), { type: type, id: id }); } };
    W.shenhe = function (id) { act('shenhe', id, '确定要审核这张单据吗？'); };
    W.zuofei = function (id) { act('zuofei', id, '确定要作废这张单据吗？'); };
    W.hongchong = function (id) { act('hongchong', id, '确定要红冲这张单据吗？'); };
    W.goprint = function (no) {
        var p = L.o && L.o.print;
        if (!p) { W.Dialog.alert('这个页面没有打印单据'); return; }
        W.Dialog.open(p + (p.indexOf('?') < 0 ? '?' : '&') + 'listNum=' + encodeURIComponent(no), '打印 ' + no, 820, 560);
    };
    // detail rows: a click on img.Imgdetail[dataID] opens/closes the slip's detail under its row
    $(doc).on('click', 'img.Imgdetail', function () {
        var img = $(this), tr = img.closest('tr'), next = tr.next('tr.detailRow');
        if (next.length) { next.remove(); img.attr('src', ROOT + 'images/plus.gif'); return; }
        $.ajax({
            url: pageUrl(), data: { type: (L.o && L.o.detail) || 'detail', id: img.attr('dataID') }, cache: false, dataType: 'text',
            success: function (h) {
                if (isPage(h)) { runPageScripts(h); return; }
                tr.after('<tr class="detailRow"><td colspan="' + tr.children().length + '">' + h + '</td></tr>');
                img.attr('src', ROOT + 'images/minus.gif');
            }
        });
    });
})(window, jQuery);
