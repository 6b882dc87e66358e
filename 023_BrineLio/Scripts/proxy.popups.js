// Buttons with data-popup: POST the popup action (with the anti-forgery token) and show the partial view it returns in #popup.
(function () {
    var token = document.querySelector('input[name="__RequestVerificationToken"]').value;
    document.querySelectorAll('[data-popup]').forEach(function (button) {
        button.addEventListener('click', function () {
            fetch(button.getAttribute('data-popup'), { method: 'POST', credentials: 'same-origin',
                headers: { 'Content-Type': 'application/x-www-form-urlencoded' },
                body: (button.getAttribute('data-args') || '') + '&__RequestVerificationToken=' + encodeURIComponent(token)
            }).then(function (r) { return r.text(); }).then(function (html) {
                if (html === 'logoff') { location.href = '/Logon/LogOut'; return; }
                document.getElementById('popup').innerHTML = html;
            });
        });
    });
})();
