// The list pages (recordings, reports): fills each table[data-read] with the first page its action
// returns (grouped rows are listed group by group); every POST carries the anti-forgery token. Tables
// that a popup brings in are filled too. data-row-actions="Label|/action|field=Column;..." adds each
// row a link per action (data-action, opened by proxy.popups.js) with the row's values as fields (a
// name the row does not hold is the value itself).
(function () {
    function fill(table) {
        var token = document.querySelector('input[name="__RequestVerificationToken"]').value;
        var columns = table.getAttribute('data-columns').split(',');
        var actions = (table.getAttribute('data-row-actions') || '').split(';').filter(Boolean).map(function (a) { return a.split('|'); });
        table.setAttribute('data-filled', '');
        fetch(table.getAttribute('data-read'), { method: 'POST', credentials: 'same-origin',
            headers: { 'Content-Type': 'application/x-www-form-urlencoded' },
            body: 'page=1&pageSize=50&' + (table.getAttribute('data-args') || '') + '&__RequestVerificationToken=' + encodeURIComponent(token)
        }).then(function (r) { return r.text(); }).then(function (text) {
            if (text === 'logoff') { location.href = '/Logon/LogOut'; return; }
            var rows = [];
            (JSON.parse(text).Data || []).forEach(function (row) { rows = rows.concat(row.Items ? [{ group: row.Key }].concat(row.Items) : [row]); });
            table.innerHTML = '<tr>' + columns.map(function (c) { return '<th>' + c + '</th>'; }).join('') + (actions.length ? '<th></th>' : '') + '</tr>' + rows.map(function (row) {
                var tr = document.createElement('tr');
                if (row.group !== undefined) { tr.innerHTML = '<th colspan="' + columns.length + '"></th>'; tr.firstChild.textContent = row.group; return tr.outerHTML; }
                columns.forEach(function (c) { var td = tr.insertCell(); td.textContent = row[c] == null ? '' : row[c]; });
                if (actions.length) {
                    var td = tr.insertCell();
                    actions.forEach(function (a) {
                        var link = document.createElement('a');
                        link.href = '#'; link.textContent = a[0]; link.setAttribute('data-action', a[1]);
                        link.setAttribute('data-args', a.slice(2).map(function (f) { var kv = f.split('='); return kv[0] + '=' + encodeURIComponent(!(kv[1] in row) ? kv[1] : row[kv[1]] == null ? '' : row[kv[1]]); }).join('&'));
                        td.appendChild(link); td.appendChild(document.createTextNode(' '));
                    });
                }
                return tr.outerHTML;
            }).join('') + (rows.length ? '' : '<tr><td colspan="' + columns.length + '">No items</td></tr>');
        });
    }
    function fillNew() { document.querySelectorAll('table[data-read]:not([data-filled])').forEach(fill); }
    fillNew();
    new MutationObserver(fillNew).observe(document.body, { childList: true, subtree: true });
})();
