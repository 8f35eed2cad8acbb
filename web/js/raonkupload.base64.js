// Viewer download page script: after the download starts, asks the handler (c16) once a
// second whether the file (k12) has gone out, then closes the window.
function raonkuploadCheckDownloadComplete(transCode, handlerUrl, popupInit) {
    if (!transCode) {
        return;
    }
    var statusUrl = handlerUrl + (handlerUrl.indexOf('?') < 0 ? '?' : '&') + 'kc=c16&k12=' + encodeURIComponent(transCode);
    var timer = setInterval(function () {
        raonkuploadAjaxText(statusUrl, function (text) {
            if (text.indexOf('[OK]') >= 0) {
                clearInterval(timer);
                window.close();
            }
        });
    }, 1000);
}
