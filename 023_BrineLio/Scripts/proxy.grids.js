// The list pages (recordings, reports): fills each table[data-read] with the first page its action
// returns (grouped rows are listed group by group); every POST carries the anti-forgery token.
(function () {
    var token = document.querySelector('input[name="__RequestVerificationToken"]').value;
    document.querySelectorAll('table[data-read]').forEach(function (table) {
        var columns = table.getAttribute('data-columns').split(',');
        fetch(table.getAttribute('data-read'), { method: 'POST', credentials: 'same-origin',
            headers: { 'Content-Type': 'application/x-www-form-urlencoded' },
            body: 'page=1&pageSize=50&' + (table.getAttribute('data-args') || '') + '&__RequestVerificationToken=' + encodeURIComponent(token)
        }).then(function (r) { return r.text(); }).then(function (text) {
            if (text === 'logoff') { location.href = '/Logon/LogOut'; return; }
            var rows = [];
            (JSON.parse(text).Data || []).forEach(function (row) { rows = rows.concat(row.Items ? [{ group: row.Key }].concat(row.Items) : [row]); });
            table.innerHTML = '<tr>' + columns.map(function (c) { return '<th>' + c + '</th>'; }).join('') + '</tr>' + rows.map(function (row) {
                var tr = document.createElement('tr');
                if (row.group !== undefined) { tr.innerHTML = '<th colspan="' + columns.length + '"></th>'; tr.firstChild.textContent = row.group; return tr.outerHTML; }
                columns.forEach(function (c) { var td = tr.insertCell(); td.textContent = row[c] == null ? '' : row[c]; });
                return tr.outerHTML;
            }).join('') + (rows.length ? '' : '<tr><td colspan="' + columns.length + '">No items</td></tr>');
        });
    });
})();
