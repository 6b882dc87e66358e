// The list pages (recordings, reports): fills each table[data-read] with the page its action returns
// (grouped rows are listed group by group), with previous/next buttons; a form[data-grid] sends its
// fields as the search (Export... sends it through proxy.popups.js). Every POST carries the anti-forgery
// token. Tables that a popup brings in are filled too. data-row-actions="Label|/action|field=Column;..."
// adds each row a link per action (data-action, opened by proxy.popups.js) with the row's values as
// fields (a name the row does not hold is the value itself; a field written %name goes URI-encoded, as
// the actions' ProxyUtils.DecodeInput expects).
(function () {
    function post(url, body) {
        var token = document.querySelector('input[name="__RequestVerificationToken"]').value;
        return fetch(url, { method: 'POST', credentials: 'same-origin',
            headers: { 'Content-Type': 'application/x-www-form-urlencoded' },
            body: body + '&__RequestVerificationToken=' + encodeURIComponent(token)
        }).then(function (r) { return r.text(); }).then(function (text) {
            if (text === 'logoff') { location.href = '/Logon/LogOut'; throw new Error('logoff'); }
            return JSON.parse(text);
        });
    }
    function read(table, page) {
        var columns = table.getAttribute('data-columns').split(','), size = 50;
        var actions = (table.getAttribute('data-row-actions') || '').split(';').filter(Boolean).map(function (a) { return a.split('|'); });
        post(table.getAttribute('data-read'), 'page=' + page + '&pageSize=' + size + '&' + (table.getAttribute('data-args') || '')).then(function (json) {
            var rows = [];
            (json.Data || []).forEach(function (row) { rows = rows.concat(row.Items ? [{ group: row.Key }].concat(row.Items) : [row]); });
            table.innerHTML = '<tr>' + columns.map(function (c) { return '<th>' + c + '</th>'; }).join('') + (actions.length ? '<th></th>' : '') + '</tr>' + rows.map(function (row) {
                var tr = document.createElement('tr');
                if (row.group !== undefined) { tr.innerHTML = '<th colspan="' + columns.length + '"></th>'; tr.firstChild.textContent = row.group; return tr.outerHTML; }
                columns.forEach(function (c) { var td = tr.insertCell(); td.textContent = row[c] == null ? '' : row[c]; });
                if (actions.length) {
                    var td = tr.insertCell();
                    actions.forEach(function (a) {
                        var link = document.createElement('a');
                        link.href = '#'; link.textContent = a[0]; link.setAttribute('data-action', a[1]);
                        link.setAttribute('data-args', a.slice(2).map(function (f) {
                            var kv = f.split('='), v = !(kv[1] in row) ? kv[1] : row[kv[1]] == null ? '' : row[kv[1]];
                            return kv[0].replace(/^%/, '') + '=' + encodeURIComponent(kv[0][0] === '%' ? encodeURIComponent(v) : v);
                        }).join('&'));
                        td.appendChild(link); td.appendChild(document.createTextNode(' '));
                    });
                }
                return tr.outerHTML;
            }).join('') + (rows.length ? '' : '<tr><td colspan="' + columns.length + '">' + (json.Errors ? 'Error: ' + JSON.stringify(json.Errors) : 'No items') + '</td></tr>');
            var pages = Math.max(1, Math.ceil((json.Total || 0) / size)), pager = table.nextElementSibling;
            if (!pager || !pager.classList.contains('pager')) { pager = document.createElement('p'); pager.className = 'pager'; table.after(pager); }
            pager.innerHTML = '<button type="button" class="prev">Previous</button> Page ' + page + ' of ' + pages + ' (' + (json.Total || 0) + ' items) <button type="button" class="next">Next</button>';
            pager.querySelector('.prev').disabled = page <= 1;
            pager.querySelector('.next').disabled = page >= pages;
            pager.querySelector('.prev').onclick = function () { read(table, page - 1); };
            pager.querySelector('.next').onclick = function () { read(table, page + 1); };
            table.setAttribute('data-page', page);
        });
    }
    // The search form's fields; an empty field is left out, so the action reads it as not given.
    function search(form) {
        var fields = window.proxyPopups.fields(form), given = new URLSearchParams();
        fields.forEach(function (v, k) { if (v !== '') given.append(k, v); });
        return given.toString();
    }
    function fillNew() {
        document.querySelectorAll('table[data-read]:not([data-filled])').forEach(function (table) {
            var form = document.querySelector('form[data-grid="' + table.id + '"]');
            table.setAttribute('data-filled', '');
            if (form && table.id) table.setAttribute('data-args', search(form));
            read(table, 1);
        });
    }
    fillNew();
    new MutationObserver(fillNew).observe(document.body, { childList: true, subtree: true });
    document.addEventListener('submit', function (e) {
        var form = e.target, table;
        if (form.hasAttribute('data-grid')) {
            e.preventDefault();
            table = document.getElementById(form.getAttribute('data-grid'));
            table.setAttribute('data-args', search(form));
            read(table, 1);
        }
    });
})();
