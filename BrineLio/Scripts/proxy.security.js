// The accounts and security pages: fills each table[data-read] (also those inside popups) with the
// first page its action returns, with Edit.../Remove links where the table names data-edit /
// data-remove ({Member} in their args is the row's value); [data-action] opens its popup (a layer
// over the page, ahead of proxy.popups.js; on the hosts page only the /Security/ editors and a host's Host permissions / Terminal services users); a popup's form posts its fields (as proxy.popups.js reads them, data-encode too; and the pressed button) to its action (or the
// button's formaction): an ok answer closes the layer (or opens data-next with the named fields)
// and refills the tables, an HTML answer replaces the layer. Every POST carries the anti-forgery token.
(function () {
    function token() { return document.querySelector('input[name="__RequestVerificationToken"]').value; }
    function post(url, body) {
        body = body instanceof URLSearchParams ? body : new URLSearchParams(body || '');
        if (!body.has('__RequestVerificationToken')) body.set('__RequestVerificationToken', token());
        return fetch(url, { method: 'POST', credentials: 'same-origin', body: body }).then(function (r) { return r.text(); }).then(function (text) {
            if (text === 'logoff') { location.href = '/Logon/LogOut'; throw 'logoff'; }
            return text;
        });
    }
    function args(template, row) {
        return (template || '').replace(/\{(\w+)\}/g, function (m, name) { return encodeURIComponent(row[name] == null ? '' : row[name]); });
    }
    function link(text, attr, url, a) {
        return '<a href="#" ' + attr + '="' + url + '" data-args="' + a.replace(/"/g, '&quot;') + '">' + text + '</a> ';
    }
    function fill(table) {
        var columns = table.getAttribute('data-columns').split(','), edit = table.getAttribute('data-edit'), remove = table.getAttribute('data-remove');
        table.setAttribute('data-filled', ''); // proxy.grids.js, loaded with it on the hosts page, leaves the table to it
        post(table.getAttribute('data-read'), 'page=1&pageSize=50&' + (table.getAttribute('data-args') || '')).then(function (text) {
            var rows = [];
            (JSON.parse(text).Data || []).forEach(function (row) { rows = rows.concat(row.Items ? [{ group: row.Key }].concat(row.Items) : [row]); });
            table.innerHTML = '<tr>' + columns.map(function (c) { return '<th>' + c + '</th>'; }).join('') + (edit || remove ? '<th></th>' : '') + '</tr>' + rows.map(function (row) {
                var tr = document.createElement('tr');
                if (row.group !== undefined) { tr.innerHTML = '<th colspan="' + columns.length + '"></th>'; tr.firstChild.textContent = row.group; return tr.outerHTML; }
                columns.forEach(function (c) { var td = tr.insertCell(); td.textContent = row[c] == null ? '' : row[c]; });
                if (edit || remove)
                    tr.insertCell().innerHTML = (edit ? link('Edit...', 'data-action', edit, args(table.getAttribute('data-edit-args'), row)) : '') +
                        (remove && row.DeletePermission !== false ? link('Remove', 'data-remove', remove, args(table.getAttribute('data-remove-args'), row)) : '');
                return tr.outerHTML;
            }).join('') + (rows.length ? '' : '<tr><td colspan="' + columns.length + '">No items</td></tr>');
        });
    }
    function refill() { document.querySelectorAll('table[data-read]').forEach(fill); }
    function open(url, a) {
        return post(url, a).then(function (html) {
            var layer = document.createElement('div');
            layer.className = 'popup-layer';
            document.body.appendChild(layer);
            show(layer, html);
        });
    }
    function show(layer, html) {
        layer.innerHTML = html;
        layer.querySelectorAll('script').forEach(function (old) { var s = document.createElement('script'); s.text = old.text; old.replaceWith(s); });
        layer.querySelectorAll('table[data-read]').forEach(fill);
    }
    function answer(text, warnOk) {
        try { var j = JSON.parse(text); } catch (e) { return null; }
        if (j && j.status && j.status !== 'ok') { alert(j.firstparam || j.status); return false; }
        // A removal that was refused (the last editor of the security) is answered ok with its warning.
        if (warnOk && j && j.firstparam) alert(unescape(j.firstparam));
        return true;
    }
    // Captured before proxy.popups.js sees the click: these popups open as layers over the page,
    // so that an editor stays open under the popups it opens.
    document.addEventListener('click', function (e) {
        var a = e.target.closest('main:not(#hosts) [data-action], #hosts [data-action^="/Security/"], #hosts [data-action="/Hosts/RemoteHostSecurity"], #hosts [data-action="/Hosts/TSUsers"], .popup-layer [data-action], [data-remove]');
        if (!a || a.tagName === 'FORM') return;
        e.preventDefault();
        e.stopPropagation();
        if (a.classList.contains('disabled')) return;
        if (a.hasAttribute('data-action')) { open(a.getAttribute('data-action'), a.getAttribute('data-args')); return; }
        if (confirm('Remove this entry?'))
            post(a.getAttribute('data-remove'), a.getAttribute('data-args')).then(function (text) { if (answer(text, true) !== false) refill(); });
    }, true);
    document.addEventListener('submit', function (e) {
        var form = e.target, layer = form.closest('.popup-layer');
        if (!layer || form.getAttribute('onsubmit')) return;
        e.preventDefault();
        var body = window.proxyPopups.fields(form), button = e.submitter;
        if (button && button.name) body.set(button.name, button.value);
        post(button && button.getAttribute('formaction') || form.getAttribute('action'), body).then(function (text) {
            var ok = answer(text);
            if (ok === null) { show(layer, text); return; }
            if (!ok) return;
            layer.remove();
            refill();
            if (form.dataset.next) open(form.dataset.next, form.dataset.nextArgs.split(',').map(function (n) { return n + '=' + encodeURIComponent(form.elements[n].value); }).join('&'));
        });
    });
    refill();
})();
