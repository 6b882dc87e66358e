// The hosts page: the group tree (SelectGroups), the selected group's hosts (SelectHostForGroup) with a link
// per host action (popups and actions go through proxy.popups.js: data-popup/data-action, data-* as fields),
// the group buttons following the selected group, and the connection window launch (GetConnectionWindowUrl; in the browser,
// where the row's DisplayWebRCLink says, the RC page that opens the connection window).
// The group and host Permissions... open their editors through proxy.security.js.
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
    // Each group's context menu (CM) as the tree gives it: Permissions... is offered where it holds Security.
    var menus = {};
    function text(tag, value) { var e = document.createElement(tag); e.textContent = value == null ? '' : value; return e; }
    // [label, attribute, action, fields from the row's host key / id / the group, or '=' a value, GET]
    var actions = [
        ['Details', 'data-popup', '/Popups/StationDetailsPopup', { hostKey: 'key', groupId: 'group' }],
        ['Host Settings', 'data-popup', '/Hosts/HostSettingsPopup', { hostKey: 'key' }],
        ['Remote Control', 'data-launch', '0'], ['View Only', 'data-launch', '1'],
        ['Connection URLs', 'data-popup', '/Hosts/ViewConnectionWindowUrl', { hKey: 'key' }, 'get'],
        ['Groups...', 'data-popup', '/Popups/GroupForHostPopup', { hostKey: 'key' }],
        ['Permissions...', 'data-action', '/Security/HostSecurity', { hostKey: 'key' }],
        ['Remove from Group', 'data-action', '/Hosts/RemoveHostFromGroup', { hostKey: 'key', groupId: 'group' }],
        ['Move to Group...', 'data-popup', '/Popups/SelectGroupPopup', { hostKey: 'key', groupId: 'group', popupAction: '=1' }],
        ['Active Services...', 'data-popup', '/Popups/ActiveHostServicePopup', { hostKey: 'key' }],
        ['Disconnect Services', 'data-action', '/Hosts/DisconnectServices', { hostKey: 'key' }],
        ['Disconnect Control Connection', 'data-action', '/Hosts/DisconnectHostControlConnection', { workstationId: 'id' }],
        ['Stop Host', 'data-action', '/Hosts/StopHostInstance', { hostKey: 'key' }],
        ['Record...', 'data-popup', '/Popups/StartRecordingPopup', { hostKey: 'key' }],
        ['Adjust Recording...', 'data-popup', '/Popups/ModifyRecordingPopup', { hostKey: 'key', mode: '=MOD' }],
        ['Stop Recording...', 'data-popup', '/Popups/ModifyRecordingPopup', { hostKey: 'key', mode: '=STOP' }],
        ['View Recordings', 'href', '/Recordings/Index?hostId=', 'id'],
        ['Wake-On-LAN', 'data-action', '/Hosts/SendWakeOnLAN', { hostKey: 'key' }],
        ['Status Update', 'data-action', '/Hosts/QueueStatusUpdate', { hostKey: 'key' }],
        ['To Default Group', 'data-action', '/Hosts/MoveToManagedGroup', { hostKey: 'key' }],
        ['To Unmanaged', 'data-action', '/Hosts/MoveToUnManagedGroup', { hostKey: 'key' }],
        ['Delete', 'data-action', '/Hosts/DeleteHost', { hostKey: 'key' }]
    ];
    function links(row, groupId) {
        var td = document.createElement('td'), values = { key: row.HostKey, id: row.HostId, group: groupId };
        actions.forEach(function (a) {
            var link = text('a', a[0]);
            link.href = a[1] === 'href' ? a[2] + encodeURIComponent(values[a[3]]) : '#';
            if (a[1] === 'data-launch') { link.setAttribute('data-launch', a[2]); link.setAttribute('data-key', row.HostKey); }
            else if (a[1] !== 'href') {
                link.setAttribute(a[1], a[2]);
                link.setAttribute('data-args', Object.keys(a[3]).map(function (f) { return f + '=' + encodeURIComponent(a[3][f][0] === '=' ? a[3][f].substring(1) : values[a[3][f]]); }).join('&'));
                if (a[4]) link.setAttribute('data-method', a[4]);
            }
            td.appendChild(link);
            td.appendChild(document.createTextNode(' '));
        });
        if (row.DisplayWebRCLink) ['Remote Control In Browser', 'View Only In Browser'].forEach(function (label, viewOnly) {
            var link = text('a', label);
            link.href = '#';
            link.setAttribute('data-launch', viewOnly);
            link.setAttribute('data-mode', '2');
            link.setAttribute('data-key', row.HostKey);
            td.appendChild(link);
            td.appendChild(document.createTextNode(' '));
        });
        return td;
    }
    function hosts(groupId) {
        group = groupId;
        var table = document.getElementById('hostGrid'), columns = table.getAttribute('data-columns').split(',');
        document.querySelectorAll('#groupActions [data-group-id]').forEach(function (b) { b.setAttribute('data-group-id', groupId); });
        document.querySelectorAll('#groupActions [data-parent-group-id]').forEach(function (b) { b.setAttribute('data-parent-group-id', groupId); });
        document.querySelectorAll('#groupActions [data-args^="groupId="]').forEach(function (b) { b.setAttribute('data-args', 'groupId=' + groupId); });
        document.querySelector('#groupActions [data-action="/Security/GroupSecurity"]').hidden = (menus[groupId] || '').indexOf('"Security"') < 0;
        var name = encodeURIComponent(document.getElementById('hostSearch').hostList.defaultValue);
        table.setAttribute('data-args', 'groupId=' + groupId + '&stationName=' + encodeURIComponent(name)); // what the export popup sends (proxy.popups.js)
        post('/Hosts/SelectHostForGroup', { groupId: groupId, page: 1, pageSize: 50, stationName: name }).then(function (json) {
            table.innerHTML = '';
            var head = table.insertRow();
            columns.concat(['']).forEach(function (c) { head.appendChild(text('th', c)); });
            (json.Data || []).forEach(function (row) {
                var tr = table.insertRow();
                columns.forEach(function (c) { tr.appendChild(text('td', row[c])); });
                tr.appendChild(links(row, groupId));
            });
            if (!(json.Data || []).length) table.insertRow().appendChild(text('td', 'No items'));
        });
    }
    function tree(list, nodes) {
        (nodes || []).forEach(function (n) {
            menus[n.Id || n.id] = n.CM;
            var li = text('li', n.Text || n.text);
            li.onclick = function (e) { e.stopPropagation(); hosts(n.Id || n.id); };
            list.appendChild(li);
            if (n.Items && n.Items.length) { var ul = document.createElement('ul'); li.appendChild(ul); tree(ul, n.Items); }
        });
    }
    // The launch link the console builds for the host (remote control or view only), shown to be opened.
    function launch(hostKey, viewOnly) {
        fetch('/Hosts/GetConnectionWindowUrl?hKey=' + encodeURIComponent(hostKey) + '&viewOnly=' + viewOnly, { credentials: 'same-origin' })
            .then(function (r) { return r.json(); }).then(function (data) {
                var popup = document.getElementById('popup'), a = text('a', typeof data === 'string' ? data : JSON.stringify(data));
                if (typeof data === 'string') a.href = data;
                popup.innerHTML = '';
                popup.appendChild(text('p', viewOnly === '1' ? 'View only:' : 'Remote control:'));
                popup.appendChild(a);
            });
    }
    // The links of the connection URLs popup call Connect(hostKey, viewOnly, mode); mode 2 opens the in-browser window.
    window.Connect = function (hostKey, viewOnly, mode) {
        if (String(mode) === '2') window.open('/Hosts/RC/' + encodeURIComponent(hostKey) + '/' + viewOnly);
        else launch(hostKey, String(viewOnly));
    };
    document.addEventListener('click', function (e) {
        var el = e.target.closest('[data-launch]');
        if (!el) return;
        e.preventDefault();
        window.Connect(el.getAttribute('data-key'), el.getAttribute('data-launch'), el.getAttribute('data-mode'));
    });
    // The host settings popup connects to the host's administration (HostSettings answers "2" while it connects,
    // "4" when the host wants a user and password, "5" for a terminal services template) and shows its settings.
    function postText(url, body) {
        return fetch(url, { method: 'POST', credentials: 'same-origin', headers: { 'Content-Type': 'application/x-www-form-urlencoded' }, body: body })
            .then(function (r) { return r.text(); });
    }
    function settings(box, fields) {
        postText('/Hosts/HostSettings', fields.toString()).then(function (t) {
            var out = box.querySelector('.hostsettings-data');
            if (t === 'logoff') location.href = '/Logon/LogOut';
            else if (t === '2') setTimeout(function () { settings(box, fields); }, 1000);
            else if (t === '4') out.textContent = 'The host refused the sign-in: enter a host user and password and connect.';
            else if (t === '5') postText('/Hosts/TSRootPopup', '__RequestVerificationToken=' + encodeURIComponent(token)).then(function (html) { out.innerHTML = html; });
            else out.innerHTML = t;
        });
    }
    function settingsForm(form) { return new URLSearchParams(new FormData(form)); }
    document.addEventListener('submit', function (e) {
        var box = e.target.closest('.hostsettings');
        if (!box || e.target.getAttribute('data-action') !== '/Hosts/HostSettings') return;
        e.preventDefault();
        e.stopPropagation();
        settings(box, settingsForm(e.target));
    }, true);
    new MutationObserver(function () {
        var box = document.querySelector('#popup .hostsettings:not([data-connecting])');
        if (!box) return;
        box.setAttribute('data-connecting', '1');
        settings(box, settingsForm(box.querySelector('form')));
    }).observe(document.getElementById('popup'), { childList: true, subtree: true });
    var group = document.getElementById('hosts').getAttribute('data-group');
    function load(clearCache) {
        post('/Hosts/SelectGroups', { groupId: group, clearCache: clearCache }).then(function (json) {
            document.getElementById('groups').innerHTML = '';
            tree(document.getElementById('groups'), json.Data || json); hosts(group);
        });
    }
    load(false);
    // The find field: SearchHostsRedirect answers the Hosts page for the name, whose list holds the hosts named so.
    document.getElementById('hostSearch').addEventListener('submit', function (e) {
        e.preventDefault();
        post('/Hosts/SearchHostsRedirect', { hostList: encodeURIComponent(e.target.hostList.value) }).then(function (json) { if (json.redirect) location.href = json.redirect; });
    });
    // A move's group picker (SelectGroupPopup, which raises groupselected with the group picked): a row's host leaves the
    // link's group for it (MoveHostToGroup), else the selected group goes under it (MoveGroupToGroup; a system group is the top).
    var moving;
    document.addEventListener('click', function (e) {
        var el = e.target.closest('[data-popup="/Popups/SelectGroupPopup"],[data-action="/Popups/SelectGroupPopup"]'), args;
        if (!el) return;
        args = new URLSearchParams(el.getAttribute('data-args') || '');
        moving = { host: args.get('hostKey'), group: args.get('groupId') || el.getAttribute('data-group-id') };
    }, true);
    document.addEventListener('groupselected', function (e) {
        if (!e.detail || !moving) return;
        window.proxyPopups.send(moving.host ? '/Hosts/MoveHostToGroup' : '/Hosts/MoveGroupToGroup', new URLSearchParams(moving.host ?
            { hostKey: moving.host, from: moving.group, to: e.detail } : { move: moving.group, to: e.detail })).then(function () { load(true); });
    });
})();
