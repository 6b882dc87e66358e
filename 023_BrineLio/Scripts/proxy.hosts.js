// The hosts page: the group tree (SelectGroups) and the selected group's hosts (SelectHostForGroup).
(function () {
    var token = document.querySelector('input[name="__RequestVerificationToken"]').value;
    function post(url, data) {
        var body = '__RequestVerificationToken=' + encodeURIComponent(token);
        Object.keys(data).forEach(function (k) { body += '&' + k + '=' + encodeURIComponent(data[k]); });
        return fetch(url, { method: 'POST', credentials: 'same-origin',
            headers: { 'Content-Type': 'application/x-www-form-urlencoded' }, body: body })
            .then(function (r) { return r.text(); })
            .then(function (t) { if (t === 'logoff') { location.href = '/Logon/LogOut'; } return JSON.parse(t); });
    }
    function text(tag, value) { var e = document.createElement(tag); e.textContent = value == null ? '' : value; return e; }
    function hosts(groupId) {
        var table = document.getElementById('hostGrid'), columns = table.getAttribute('data-columns').split(',');
        post('/Hosts/SelectHostForGroup', { groupId: groupId, page: 1, pageSize: 50 }).then(function (json) {
            table.innerHTML = '';
            var head = table.insertRow();
            columns.forEach(function (c) { head.appendChild(text('th', c)); });
            (json.Data || []).forEach(function (row) {
                var tr = table.insertRow();
                columns.forEach(function (c) { tr.appendChild(text('td', row[c])); });
            });
        });
    }
    function tree(list, nodes) {
        (nodes || []).forEach(function (n) {
            var li = text('li', n.Text || n.text);
            li.onclick = function (e) { e.stopPropagation(); hosts(n.Id || n.id); };
            list.appendChild(li);
            if (n.Items && n.Items.length) { var ul = document.createElement('ul'); li.appendChild(ul); tree(ul, n.Items); }
        });
    }
    var group = document.getElementById('hosts').getAttribute('data-group');
    post('/Hosts/SelectGroups', { groupId: group, clearCache: false }).then(function (json) { tree(document.getElementById('groups'), json.Data || json); });
    hosts(group);
})();
