// Viewer page script: the browser flags and the text request that the pages written by
// SELRITIXHandler.Viewer call.
var raonkuploadBrowser = (function (ua) {
    var ieMatch = /MSIE (\d+)|Trident\/.*rv:(\d+)/.exec(ua);
    var edge = /Edge?\//.test(ua);
    var opera = /OPR\/|Opera/.test(ua);
    var chrome = /Chrome\//.test(ua) && !edge && !opera;
    return {
        ie: ieMatch != null,
        ieVersion: ieMatch != null ? parseInt(ieMatch[1] || ieMatch[2], 10) : 0,
        edge: edge,
        chrome: chrome,
        gecko: /Gecko\//.test(ua),
        opera: opera,
        safari: /Safari\//.test(ua) && !chrome && !edge && !opera
    };
})(navigator.userAgent);

function raonkuploadAjaxText(url, callback) {
    var xhr = new XMLHttpRequest();
    xhr.onreadystatechange = function () {
        if (xhr.readyState == 4) {
            if (document.readyState == 'loading') {
                document.addEventListener('DOMContentLoaded', function () { callback(xhr.responseText); });
            } else {
                callback(xhr.responseText);
            }
        }
    };
    xhr.open('GET', url, true);
    xhr.send(null);
}
