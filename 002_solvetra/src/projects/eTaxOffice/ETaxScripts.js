// Helper run in the portal page by the embedded-browser workflows (loaded again after each navigation):
// eFile.uploadFileToWebView puts a file, given as base64, into the page's file field as if the user had picked
// it; eFile.checkUploadedFiles tells, as JSON text, which files the page's file fields hold.
window.eFile = {
    uploadFileToWebView: function (name, base64) {
        var input = document.querySelector("input[type='file']");
        if (!input) {
            return false;
        }
        var bytes = atob(base64), data = new Uint8Array(bytes.length);
        for (var i = 0; i < bytes.length; i++) {
            data[i] = bytes.charCodeAt(i);
        }
        var transfer = new DataTransfer();
        if (input.multiple) {
            for (var j = 0; j < input.files.length; j++) {
                transfer.items.add(input.files[j]);
            }
        }
        transfer.items.add(new File([data], name));
        input.files = transfer.files;
        input.dispatchEvent(new Event('input', { bubbles: true }));
        input.dispatchEvent(new Event('change', { bubbles: true }));
        return true;
    },
    checkUploadedFiles: function () {
        var files = [];
        document.querySelectorAll("input[type='file']").forEach(function (input) {
            for (var i = 0; i < input.files.length; i++) {
                files.push({ file: input.files[i].name, hasWarning: false, warningContent: "" });
            }
        });
        return JSON.stringify(files);
    }
};
