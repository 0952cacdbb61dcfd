/*
 * A stand-in for LODOP, the print control (not the real thing). Pages that print at once call it as the global
 * LODOP: Version (not null: a control is there), PRINT_INIT(title), ADD_PRINT_HTM(top, left, width, height, html)
 * and PRINTA() (print, letting the user choose the printer). This plain script gives them the same calls and
 * prints the collected HTML through the browser's own print dialog, from a hidden frame in the top window,
 * so the job outlives the page that navigates right after it. Pages load it as js/lodop.js.
 */
(function (W) {
    var job = { title: '', parts: [] };
    var esc = function (s) { return String(s).replace(/&/g, '&amp;').replace(/</g, '&lt;'); };
    function print() {
        var host = W;
        try { if (W.top.document.body) { host = W.top; } } catch (e) { host = W; }
        var d = host.document, f = d.getElementById('lodopFrame');
        if (!f) {
            f = d.createElement('iframe');
            f.id = 'lodopFrame';
            f.style.cssText = 'position:absolute;left:-9999px;top:0;width:210mm;height:297mm;border:0';
            d.body.appendChild(f);
        }
        var doc = f.contentWindow.document;
        doc.open();
        doc.write('<!DOCTYPE html><html><head><meta charset="utf-8"><title>' + esc(job.title) + '</title>' +
            '<style>@page { size: A4; margin: 0; } body { margin: 0; } .lodopItem { position: absolute; }</style></head><body>' +
            job.parts.join('') + '</body></html>');
        doc.close();
        f.contentWindow.focus();
        f.contentWindow.print();
        return true;
    }
    W.LODOP = {
        Version: '6.2.2.6 (stand-in)',
        PRINT_INIT: function (title) { job = { title: title || '', parts: [] }; return true; },
        ADD_PRINT_HTM: function (top, left, width, height, html) {
            job.parts.push('<div class="lodopItem" style="top:' + top + ';left:' + left + ';width:' + width + ';min-height:' + height + '">' + html + '</div>');
            return true;
        },
        PRINT: print,
        PRINTA: print,
        PREVIEW: print
    };
})(window);
