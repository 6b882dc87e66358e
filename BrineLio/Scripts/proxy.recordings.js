// The recordings page: the sessions grid (SelectUserSession, grouped by host, with the page's own arguments) and a
// link per session: details, playback (the launch link of GetPlayRecordingUrl; in the browser, where the row's DisplayWebRPLink
// says, the RP page that opens the player), delete through the confirmation
// popup (ConfirmPopup, its OK posts DeleteRecording). Popups open through proxy.popups.js.
(function () {
    var token = document.querySelector('input[name="__RequestVerificationToken"]').value;
    var table = document.getElementById('recordings'), columns = table.getAttribute('data-columns').split(',');
    var RemoveSelectedSession = '3'; // ConfirmActionType
    function text(tag, value) { var e = document.createElement(tag); e.textContent = value == null ? '' : value; return e; }
    function link(label, attributes) {
        var a = text('a', label);
        a.href = '#';
        Object.keys(attributes).forEach(function (k) { a.setAttribute(k, attributes[k]); });
        return a;
    }
    function post(url, body) {
        return fetch(url, { method: 'POST', credentials: 'same-origin', headers: { 'Content-Type': 'application/x-www-form-urlencoded' },
            body: body + '&__RequestVerificationToken=' + encodeURIComponent(token) }).then(function (r) { return r.text(); })
            .then(function (t) { if (t === 'logoff') location.href = '/Logon/LogOut'; return t; });
    }
    function load() {
        post('/Recordings/SelectUserSession', 'page=1&pageSize=50&' + (table.getAttribute('data-args') || '')).then(function (t) {
            table.innerHTML = '';
            var head = table.insertRow();
            columns.concat(['']).forEach(function (c) { head.appendChild(text('th', c)); });
            var groups = JSON.parse(t).Data || [];
            groups.forEach(function (g) {
                var th = text('th', g.Key);
                th.colSpan = columns.length + 1;
                table.insertRow().appendChild(th);
                (g.Items || [g]).forEach(function (row) {
                    var tr = table.insertRow(), td = document.createElement('td');
                    columns.forEach(function (c) { tr.appendChild(text('td', row[c])); });
                    td.appendChild(link('Details', { 'data-popup': '/Recordings/UserSessionDetail', 'data-args': 'sessionId=' + row.SessionId }));
                    td.appendChild(document.createTextNode(' '));
                    td.appendChild(link('Play', { 'data-play': row.SessionId }));
                    td.appendChild(document.createTextNode(' '));
                    if (row.DisplayWebRPLink) {
                        td.appendChild(link('Play In Browser', { href: '/Recordings/RP/' + encodeURIComponent(row.SessionKey), target: '_blank' }));
                        td.appendChild(document.createTextNode(' '));
                    }
                    td.appendChild(link('Delete...', { 'data-popup': '/Popups/ConfirmPopup', 'data-args': 'val=' + encodeURIComponent('{' + row.SessionId + '}') + '&mode=' + RemoveSelectedSession }));
                    tr.appendChild(td);
                });
            });
            if (!groups.length) { var td = text('td', 'No items'); td.colSpan = columns.length + 1; table.insertRow().appendChild(td); }
        });
    }
    document.addEventListener('click', function (e) {
        var play = e.target.closest('[data-play]'), ok = e.target.closest('.popup.confirm .ok'), popup = document.getElementById('popup');
        if (play) {
            e.preventDefault();
            fetch('/Recordings/GetPlayRecordingUrl?sKey=' + encodeURIComponent(play.getAttribute('data-play')), { credentials: 'same-origin' })
                .then(function (r) { return r.json(); }).then(function (url) {
                    var a = text('a', typeof url === 'string' ? url : JSON.stringify(url));
                    if (typeof url === 'string') a.href = url;
                    popup.innerHTML = '';
                    popup.appendChild(text('p', 'Playback:'));
                    popup.appendChild(a);
                });
        } else if (ok && ok.parentNode.getAttribute('data-mode') === RemoveSelectedSession) {
            post('/Recordings/DeleteRecording', 'sessionKey=' + encodeURIComponent(ok.parentNode.getAttribute('data-value'))).then(function (t) {
                var data = JSON.parse(t);
                popup.innerHTML = '';
                popup.appendChild(text('p', data.status + (data.firstparam ? ': ' + data.firstparam : '')));
                load();
            });
        }
    });
    load();
})();
