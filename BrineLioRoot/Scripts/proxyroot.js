// Landing page: browser banner, Host-on-Demand share link, Mac download link, compatibility panel.
function BrowserCompat(url) {
    var wc = encodeURIComponent(window.location.origin + $('#hod').data('wc'));
    $.post(url, { clickOnce3Ready: false, clickOnce4Ready: false, wc: wc }, function (html) { $('#about').html(html); });
}
$(function () {
    var hod = $('#hod');
    if (!hod.length) return;
    var wc = encodeURIComponent(window.location.origin + hod.data('wc'));
    $.post(hod.data('banner'), { clickOnce3Ready: false, clickOnce4Ready: false }, function (html) { $('#banner').html(html); });
    if (String(hod.data('hod')) === '1') {
        $.post(hod.data('sharelink'), { clickOnce3Ready: false, clickOnce4Ready: false, wc: wc }, function (url) {
            if (url) $('#shareLink').attr('href', url).removeClass('nodisplay');
        });
    }
    if (!$('#macDownload').hasClass('nodisplay')) {
        $.post(hod.data('macdownload'), { wc: wc }, function (html) { $('#macDownload').html(html); });
    }
});
