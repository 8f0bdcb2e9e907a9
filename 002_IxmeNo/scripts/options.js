// Script of the other-settings page (module/Setting/Setting.aspx); the master's cas.js has the
// rest (SetSaveFlag, CofirmCancel, CheckInput, checkFileExtension).

// Rows per page: keeps only the digits typed (the server checks the range 1-100).
function ValidateText(textbox)
{
    textbox.value = textbox.value.replace(/[^0-9]/g, "");
}
