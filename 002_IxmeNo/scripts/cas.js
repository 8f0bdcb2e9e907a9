// Client functions that the site's server code names in its attributes and scripts: the master
// page, the log-in page, the filter page's date boxes and calendar, the popup window and the
// unsaved-data prompts. The master page includes this file; pages with functions of their own
// keep them in a file of their own and include it too.

// A field of the page by its ID, inside the master's content placeholder or on a page of its own.
function casField(id) {
    return document.getElementById(id) || document.getElementById('ctl00_Content_' + id);
}

// Log-in page: the password box.
function CheckInput(obj, e) {
    return true;
}

function SelectInput(obj, e) {
    obj.select();
}

// Date filters: the check box enables its three date boxes.
function CheckBoxChange(chk, id0, id1, id2) {
    var ids = [id0, id1, id2];
    for (var i = 0; i < ids.length; i++) {
        document.getElementById(ids[i]).disabled = !chk.checked;
    }
}

// Date boxes: digits only; padded with zeros; an empty box takes today's day, month or year.
function casDigits(obj) {
    var v = obj.value.replace(/[^0-9]/g, '');
    if (v != obj.value) obj.value = v;
}
function Validate_d(obj) { casDigits(obj); }
function Validate_m(obj) { casDigits(obj); }
function Validate_y(obj) { casDigits(obj); }

function casPad(obj, len) {
    if (obj.value != '' && obj.value.length < len) {
        obj.value = ('0000' + obj.value).slice(-len);
    }
}
function Pad_d(obj) { casPad(obj, 2); }
function Pad_m(obj) { casPad(obj, 2); }
function Pad_y(obj) { casPad(obj, 4); }

function Validate_empty(obj, part) {
    if (obj.value == '') {
        var today = new Date();
        obj.value = String(part == 'd' ? today.getDate() : part == 'm' ? today.getMonth() + 1 : today.getFullYear());
    }
}

// Popup window: a page in a frame over the page, closed by the page in it (parent.hidePopWin).
function initPopUp() {
    if (document.getElementById('popupMask')) return;
    var mask = document.createElement('div');
    mask.id = 'popupMask';
    mask.className = 'popup_mask';
    var box = document.createElement('div');
    box.id = 'popupContainer';
    box.className = 'popup_container';
    var frame = document.createElement('iframe');
    frame.id = 'popupFrame';
    frame.name = 'popupFrame';
    frame.frameBorder = '0';
    box.appendChild(frame);
    document.body.appendChild(mask);
    document.body.appendChild(box);
}

function showPopWin(url, width, height) {
    initPopUp();
    var box = document.getElementById('popupContainer');
    var frame = document.getElementById('popupFrame');
    box.style.width = width + 'px';
    box.style.height = height + 'px';
    frame.style.width = width + 'px';
    frame.style.height = height + 'px';
    frame.src = url;
    document.getElementById('popupMask').style.display = 'block';
    box.style.display = 'block';
}

function hidePopWin() {
    var mask = document.getElementById('popupMask');
    if (!mask) return;
    mask.style.display = 'none';
    document.getElementById('popupContainer').style.display = 'none';
    document.getElementById('popupFrame').src = 'about:blank';
}

// Date picker: ticks the date check box and opens the calendar on the three boxes' form names.
function Calendar(chkId, dayId, monthId, yearId) {
    var chk = document.getElementById(chkId);
    if (!chk.checked) {
        chk.checked = true;
        CheckBoxChange(chk, dayId, monthId, yearId);
    }
    showPopWin('popup/Calendar.aspx?day=' + encodeURIComponent(document.getElementById(dayId).name)
        + '&month=' + encodeURIComponent(document.getElementById(monthId).name)
        + '&year=' + encodeURIComponent(document.getElementById(yearId).name), 240, 175, null);
}

// Calendar page: takes the opener's date into its hidden fields and posts it back to be shown.
function casQuery(name) {
    var m = new RegExp('[?&]' + name + '=([^&]*)').exec(window.location.search);
    return m ? decodeURIComponent(m[1]) : '';
}

function GetDate() {
    var form = parent.document.aspnetForm;
    document.getElementById('day_hidden').value = form[casQuery('day')].value;
    document.getElementById('month_hidden').value = form[casQuery('month')].value;
    document.getElementById('year_hidden').value = form[casQuery('year')].value;
    document.forms[0].submit();
}

// Calendar page: the day already selected is the opener's date; nothing to write back.
function Close() {
    parent.hidePopWin(false);
}

// Unsaved data: a page marks its hidden saveFlag (and localSaveFlag / timesettingSaveFlag) "1";
// leaving it then asks first.
function casFlag(id) {
    var f = casField(id);
    return f != null && f.value == '1';
}

function SetSaveFlag() {
    casField('saveFlag').value = '1';
}

function CofirmCancel(msg) {
    return !casFlag('saveFlag') || confirm(msg);
}

function CofirmTimeTableCancel(msg) {
    return !(casFlag('saveFlag') || casFlag('localSaveFlag')) || confirm(msg);
}

function CofirmTimeSettingCancel(msg) {
    return !(casFlag('saveFlag') || casFlag('localSaveFlag') || casFlag('timesettingSaveFlag')) || confirm(msg);
}

// File inputs: only a .csv file is taken; the upload button is enabled for it.
function checkFileExtension(input, msg, btnClientId) {
    var ok = /\.csv$/i.test(input.value);
    if (!ok && input.value != '') {
        alert(msg);
        input.value = '';
    }
    if (btnClientId) document.getElementById(btnClientId).disabled = !ok;
    return ok;
}
