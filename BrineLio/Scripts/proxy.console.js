// The console's home page (and the Licenses page's summary popup): loads the dashboard widgets (partial views) and fills their grids
// from the JSON the Select/Read actions return; a widget's form[data-grid] (group, sort, filter) sends its
// fields to its grid's action when changed; every POST carries the anti-forgery token.
(function () {
    var token = document.querySelector('input[name="__RequestVerificationToken"]').value;
    function post(url, args) {
        return fetch(url, { method: 'POST', credentials: 'same-origin',
            headers: { 'Content-Type': 'application/x-www-form-urlencoded' },
            body: (args ? args + '&' : '') + '__RequestVerificationToken=' + encodeURIComponent(token) });
    }
    function logoffIfAsked(text) {
        if (text === 'logoff') { location.href = '/Logon/LogOut'; return true; }
        return false;
    }
    function fillGrid(table) {
        var columns = table.getAttribute('data-columns').split(',');
        post(table.getAttribute('data-read'), table.getAttribute('data-args')).then(function (r) { return r.text(); }).then(function (text) {
            if (logoffIfAsked(text)) return;
            var json = JSON.parse(text), rows = json.Data || json;
            var head = '<tr>' + columns.map(function (c) { return '<th>' + c + '</th>'; }).join('') + '</tr>';
            var body = (rows.length ? rows : []).map(function (row) {
                return '<tr>' + columns.map(function (c) {
                    var td = document.createElement('td'); td.textContent = row[c] == null ? '' : row[c]; return td.outerHTML;
                }).join('') + '</tr>';
            }).join('');
            table.innerHTML = head + (body || '<tr><td colspan="' + columns.length + '">No items</td></tr>');
        });
    }
    function load(element) {
        post(element.getAttribute('data-load')).then(function (r) { return r.text(); }).then(function (html) {
            if (logoffIfAsked(html)) return;
            element.innerHTML = html;
            element.querySelectorAll('table[data-read]').forEach(fillGrid);
        });
    }
    document.addEventListener('change', function (e) {
        var form = e.target.form;
        if (!form || !form.hasAttribute('data-grid')) return;
        var table = document.getElementById(form.getAttribute('data-grid'));
        table.setAttribute('data-args', window.proxyPopups.fields(form).toString());
        fillGrid(table);
    });
    // Every data-load element, the dashboard's and those a popup brings in later (License Summary), is loaded once.
    function loadNew() {
        document.querySelectorAll('[data-load]:not([data-loaded])').forEach(function (element) { element.setAttribute('data-loaded', ''); load(element); });
    }
    loadNew();
    new MutationObserver(loadNew).observe(document.body, { childList: true, subtree: true });
})();
