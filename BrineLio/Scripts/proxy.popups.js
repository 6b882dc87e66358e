// Buttons and links with data-popup or data-action: POST the action (with the anti-forgery token and the
// element's data-args and other data-* values as fields; data-method="get" for GET actions) and show the
// partial view it returns in #popup. A form with data-action posts its fields there and shows the result
// (a partial view, or the JSON status and message); a field marked data-encode goes URI-encoded, as the
// actions' ProxyUtils.DecodeInput expects. Also works for elements inside a loaded popup; a popup's own
// button (Close, Cancel) answered with a plain "ok" closes the popup. A popup opened from a popup is nested:
// its form or button answered with a plain "ok" shows again (asked anew, so with the change) the popup it was
// opened from, and a link in a popup answered so shows its own popup again; so does a Cancel/Close that removed
// its popup (a top-level one leaves #popup empty). A form posts to the pressed button's formaction where it has one.
// An element with data-poll asks that action (with the same fields) each second while the answer is WAIT; its last
// answer, as any other answer to a link in a popup, is shown atop, in the popup shown again. An answer naming an exported
// file (GetExportedFile) downloads it. A nested popup's form answered with an error stays, the error shown above it.
// Export... (data-export: the export action; data-table: the list it exports): the export popup's form posts the
// list's search (its data-args), shown page (data-page) and page size with the choices to the action.
(function () {
    if (window.proxyPopups) return;
    var opened = []; // the requests of the popups shown, each nested one after the one it was opened from
    var exporter; // the Export... button the export popup was opened from
    window.proxyPopups = { fields: formFields, send: send };
    function token() {
        var input = document.querySelector('input[name="__RequestVerificationToken"]');
        return input ? input.value : '';
    }
    function popup() {
        var div = document.getElementById('popup');
        if (!div) { div = document.createElement('div'); div.id = 'popup'; (document.querySelector('main') || document.body).appendChild(div); }
        return div;
    }
    function show(req, response) {
        var json = (response.headers.get('Content-Type') || '').indexOf('json') >= 0;
        return response.text().then(function (text) {
            if (text === 'logoff') { location.href = '/Logon/LogOut'; return; }
            if (!json) { if (!req.form) opened = req.nested ? opened.concat([req]) : [req]; popup().innerHTML = text; return; }
            var data = JSON.parse(text), p = document.createElement('p');
            if (data && (data.status === 'fatal' || data.status === 'fatalredirect')) { location.href = '/Logon/LogOut'; return; }
            if (req.poll && data && data.firstparam === 'WAIT') { setTimeout(function () { send(req.poll, req.fields, req.method, req); }, 1000); return; }
            p.className = 'result ' + (data && data.status || '');
            p.textContent = data && data.status !== undefined ? data.status + (data.firstparam ? ': ' + unescape(String(data.firstparam)) : '') : String(data);
            if (req.el && req.nested && !req.poll && data && data.status === 'error') { req.el.querySelectorAll('p.result').forEach(function (old) { old.remove(); }); req.el.prepend(p); return; }
            if (data && data.status === 'ok' && /\/GetExportedFile\?/.test(data.firstparam)) { location.href = data.firstparam; if (!req.nested) popup().innerHTML = ''; return; }
            if (req.nested && data && (data.status === 'ok' && !data.firstparam || req.poll || !req.form && !req.button)) {
                if (req.form || req.button) opened.pop();
                if (opened.length) { reopen().then(function () { if (data.status !== 'ok' || data.firstparam) (popup().querySelector('.popup') || popup()).prepend(p); }); return; }
                if (req.button) { popup().innerHTML = ''; return; }
            }
            popup().innerHTML = '';
            popup().appendChild(p);
        });
    }
    function reopen() { var req = opened.pop(); return send(req.url, req.fields, req.method, { nested: true }); }
    // Cancel/Close that removed its popup (this.form.remove()): the popup it was opened from again, or an empty #popup.
    function back() { opened.pop(); if (opened.length) reopen(); else popup().innerHTML = ''; }
    function send(url, fields, method, req) {
        req = Object.assign({ url: url, fields: fields, method: method }, req);
        if (!fields.has('__RequestVerificationToken')) fields.append('__RequestVerificationToken', token());
        if (method === 'get') return fetch(url + (url.indexOf('?') < 0 ? '?' : '&') + fields, { credentials: 'same-origin' }).then(show.bind(null, req));
        return fetch(url, { method: 'POST', credentials: 'same-origin',
            headers: { 'Content-Type': 'application/x-www-form-urlencoded' }, body: fields.toString() }).then(show.bind(null, req));
    }
    // A form's fields as the actions bind them (a checkbox without a value as true/false).
    function formFields(form) {
        var fields = new URLSearchParams();
        Array.prototype.forEach.call(form.elements, function (input) {
            if (!input.name || input.disabled || /^(submit|button|reset)$/.test(input.type) || (input.type === 'radio' && !input.checked)) return;
            if (input.type === 'select-multiple') Array.prototype.forEach.call(input.selectedOptions, function (o) { fields.append(input.name, o.value); });
            else if (input.type === 'checkbox' && !input.hasAttribute('value')) fields.append(input.name, input.checked ? 'true' : 'false');
            else if (input.type !== 'checkbox' || input.checked) fields.append(input.name, input.hasAttribute('data-encode') ? encodeURIComponent(input.value) : input.value);
        });
        return fields;
    }
    // The account pickers: finds the form's searchText in its searchDomain (SearchADByName, or the form's
    // data-search action) and fills the form's account fields from the one hit or the chosen one of several.
    window.proxySearchAccount = function (form) {
        var results = form.querySelector('.search-results');
        fetch(form.dataset.search || '/Security/SearchADByName', { method: 'POST', credentials: 'same-origin', body: new URLSearchParams({ domainName: form.searchDomain.value,
            text: encodeURIComponent(form.searchText.value), accountType: form.accountType.value, __RequestVerificationToken: token() }) }).then(function (r) { return r.text(); }).then(function (text) {
            if (text === 'logoff') { location.href = '/Logon/LogOut'; return; }
            var hit = JSON.parse(text);
            if (typeof hit !== 'string') { pick(form, hit.accountid ? { AccountId: hit.accountid, AccountName: hit.accountname, DisplayName: hit.displayname, EmailAddress: hit.email } : hit); results.innerHTML = ''; return; }
            results.innerHTML = hit;
            results.querySelector('#btnSelectPopupClose').onclick = function () { results.innerHTML = ''; };
            results.querySelector('#btnSelectADObject').onclick = function () {
                var r = results.querySelector('input[name=selectADObject]:checked');
                if (r) pick(form, { AccountId: r.value, AccountName: r.getAttribute('text'), AccountAuthority: r.getAttribute('Authority'), DisplayName: r.getAttribute('DisplayName'), EmailAddress: r.getAttribute('Email') });
                results.innerHTML = '';
            };
        });
    };
    function pick(form, hit) {
        var set = function (name, value) { if (form.elements[name]) form.elements[name].value = value || ''; };
        set('uniqueId', (form.dataset.prefix || '') + hit.AccountId);
        set('accountId', hit.AccountId);
        set('accountName', hit.AccountName);
        set('accountAuthority', hit.AccountAuthority);
        set('displayName', hit.DisplayName);
        set('emailAddress', hit.EmailAddress);
    }
    document.addEventListener('click', function (e) {
        var div = document.getElementById('popup');
        if (div && !e.target.isConnected && e.composedPath().indexOf(div) >= 0 && !div.children.length) back();
        var el = e.target.closest('[data-popup],[data-action]');
        if (!el || el.tagName === 'FORM') return;
        e.preventDefault();
        if (el.classList.contains('disabled') || el.disabled) return;
        if (el.hasAttribute('data-export')) exporter = el;
        var fields = new URLSearchParams(el.getAttribute('data-args') || '');
        Object.keys(el.dataset).forEach(function (k) {
            if (['popup', 'action', 'args', 'method'].indexOf(k) < 0) fields.append(k, el.dataset[k]);
        });
        send(el.getAttribute('data-popup') || el.getAttribute('data-action'), fields, el.getAttribute('data-method'), { nested: !!el.closest('#popup'), button: el.tagName === 'BUTTON', poll: el.getAttribute('data-poll') });
    });
    document.addEventListener('submit', function (e) {
        var form = e.target, table, fields;
        if (form.classList.contains('export') && exporter) {
            e.preventDefault();
            table = document.getElementById(exporter.getAttribute('data-table'));
            fields = new URLSearchParams(table.getAttribute('data-args') || '');
            fields.set('pageNum', table.getAttribute('data-page') || 1);
            fields.set('pageSize', 50);
            formFields(form).forEach(function (v, k) { fields.append(k, v); });
            send(exporter.getAttribute('data-export'), fields, 'post', { form: true, el: form });
            return;
        }
        if (!form.hasAttribute('data-action')) return;
        e.preventDefault();
        var action = e.submitter && e.submitter.getAttribute('formaction') || form.getAttribute('data-action');
        send(action, formFields(form), form.getAttribute('data-method'), { nested: !!form.closest('#popup'), form: true, poll: form.getAttribute('data-poll'), el: form });
    });
    // The menu's timer (ProxyMenu names the session's auto-suspend warning seconds, inactivity minutes and auto-logout seconds
    // past the suspend): the recording errors the gateway reported (CheckNotifications) shown in the menu (GetNotifications)
    // every 30 s, each list in place of the one before; the warning seconds before the minutes without a click or key are up (none: 0 minutes) InActiveSessionPopup,
    // then SuspendedSessionPopup (Continue: ContinueSession), and when its seconds are up too, signed out as its Sign out link.
    var menu = document.currentScript, idle = Date.now(), shown = 0, ticks = 0;
    if (menu && menu.hasAttribute('data-suspend-timeout')) {
        ['click', 'keydown'].forEach(function (name) { document.addEventListener(name, function () { idle = Date.now(); shown = 0; }, true); });
        setInterval(function () {
            var minutes = +menu.getAttribute('data-suspend-timeout'), left = minutes * 60 - (Date.now() - idle) / 1000;
            var stage = !minutes ? 0 : left <= -menu.getAttribute('data-logout-timeout') ? 3 : left <= 0 ? 2 : left <= +menu.getAttribute('data-suspend-warning') ? 1 : 0;
            if (stage === 3) { location.href = '/Logon/LogOut'; return; }
            if (stage > shown) send(stage === 2 ? '/Home/SuspendedSessionPopup' : '/Home/InActiveSessionPopup', new URLSearchParams(), 'get', {});
            shown = Math.max(shown, stage);
            if (++ticks % 6) return;
            get('/Home/CheckNotifications').then(function (text) {
                if (JSON.parse(text).firstparam === '1') get('/Home/GetNotifications').then(function (html) {
                    document.querySelectorAll('ul.notifications').forEach(function (list) { list.remove(); });
                    menu.insertAdjacentHTML('beforebegin', html);
                });
            });
        }, 5000);
    }
    function get(url) { return fetch(url, { credentials: 'same-origin' }).then(function (r) { return r.text(); }); }
})();
