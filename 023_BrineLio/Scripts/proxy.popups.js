// Buttons and links with data-popup or data-action: POST the action (with the anti-forgery token and the
// element's data-args and other data-* values as fields; data-method="get" for GET actions) and show the
// partial view it returns in #popup. A form with data-action posts its fields there and shows the result
// (a partial view, or the JSON status and message); a field marked data-encode goes URI-encoded, as the
// actions' ProxyUtils.DecodeInput expects. Also works for elements inside a loaded popup; a popup's own
// button (Close, Cancel) answered with a plain "ok" closes the popup. A popup opened from a popup is nested:
// its form or button answered with a plain "ok" shows again (asked anew, so with the change) the popup it was
// opened from, and a link in a popup answered so shows its own popup again.
(function () {
    if (window.proxyPopups) return;
    var opened = []; // the requests of the popups shown, each nested one after the one it was opened from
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
            if (req.nested && data && data.status === 'ok' && !data.firstparam) {
                if (req.form || req.button) opened.pop();
                if (opened.length) { req = opened.pop(); send(req.url, req.fields, req.method, { nested: true }); return; }
                if (req.button) { popup().innerHTML = ''; return; }
            }
            p.className = 'result ' + (data && data.status || '');
            p.textContent = data && data.status !== undefined ? data.status + (data.firstparam ? ': ' + unescape(String(data.firstparam)) : '') : String(data);
            popup().innerHTML = '';
            popup().appendChild(p);
        });
    }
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
        var el = e.target.closest('[data-popup],[data-action]');
        if (!el || el.tagName === 'FORM') return;
        e.preventDefault();
        if (el.classList.contains('disabled') || el.disabled) return;
        var fields = new URLSearchParams(el.getAttribute('data-args') || '');
        Object.keys(el.dataset).forEach(function (k) {
            if (['popup', 'action', 'args', 'method'].indexOf(k) < 0) fields.append(k, el.dataset[k]);
        });
        send(el.getAttribute('data-popup') || el.getAttribute('data-action'), fields, el.getAttribute('data-method'), { nested: !!el.closest('#popup'), button: el.tagName === 'BUTTON' });
    });
    document.addEventListener('submit', function (e) {
        var form = e.target;
        if (!form.hasAttribute('data-action')) return;
        e.preventDefault();
        send(form.getAttribute('data-action'), formFields(form), form.getAttribute('data-method'), { nested: !!form.closest('#popup'), form: true });
    });
})();
