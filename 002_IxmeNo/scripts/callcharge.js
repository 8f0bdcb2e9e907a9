// Scripts of the call-charge setting pages (module/CallChargeSetting) and their popups
// (popup/Upload, CopyTable, CopyDay, ColorPicker). The popup window, the save flags and the
// unsaved-data prompts are in cas.js.

// Import: asks first when there is unsaved data, then opens the upload popup for this page's
// table (ChargeTable.aspx -> mode=chargetable, TimeTable.aspx -> timetable, HolidayTable.aspx ->
// holidaytable).
function ImportConfirmCancel(msg) {
    if (!CofirmCancel(msg)) return;
    var mode = /(\w+)\.aspx/i.exec(window.location.pathname)[1].toLowerCase();
    initPopUp();
    showPopWin('../../popup/Upload.aspx?mode=' + mode, 400, 120, null);
}

// Time table copy: opens the copy popup with the shown table as the source.
function CopyConfirmCancel(msg, table) {
    if (!CofirmCancel(msg)) return;
    initPopUp();
    showPopWin('../../popup/CopyTable.aspx?mode=timetable&table=' + table, 250, 130, null);
}

// Charge table: a charge has at most 7 digits before and 6 after the decimal separator, a
// duration only digits. The table or OPE list posts back when every box on the page is valid;
// otherwise the message is shown and the list goes back to its choice.
function CheckTable(ddl, kind, errMsg) {
    var boxes = document.getElementsByTagName('input');
    for (var i = 0; i < boxes.length; i++) {
        var name = boxes[i].name || '';
        var valid = /_duration$/.test(name) ? /^\d*$/ : /^\d{0,7}([.,]\d{0,6})?$/;
        if (/\$txt_(flat|unit)charge(_duration)?$/.test(name) && !valid.test(boxes[i].value)) {
            alert(errMsg);
            for (var j = 0; j < ddl.options.length; j++) {
                if (ddl.options[j].defaultSelected) ddl.selectedIndex = j;
            }
            return;
        }
    }
    ChargeTablePostBack(kind);
}

// Leading digits column heading: asks first when there is unsaved data.
function LeadingDigitsCofirmCancel(msg) {
    if (CofirmCancel(msg)) LeadingDigitsPostBack();
}

// After an import the next submit of the page binds its grid to the imported values (the page
// sees the field "refresh") instead of keeping the text boxes as posted.
function RefreshChargeTable() {
    var refresh = document.createElement('input');
    refresh.type = 'hidden';
    refresh.name = 'refresh';
    refresh.value = '1';
    document.aspnetForm.appendChild(refresh);
}

function RefreshHolidayTable() {
    RefreshChargeTable();
}

// After a day copy the time setting page is loaded again from the session, keeping its flags.
function RefreshTimeSetting() {
    var url = window.location.href.replace(/&(timesettingflag|flag)=[^&]*/g, '') + '&timesettingflag=true';
    if (casFlag('saveFlag')) url += '&flag=true';
    window.location.href = url;
}

// Colour picker: the typed colour is shown beside the box; a swatch click sets the box.
function AssignColorToTextbox(textbox) {
    if (/^#[0-9a-f]{6}$/i.test(textbox.value)) {
        document.getElementById('tbx_selected_color_bck').style.backgroundColor = textbox.value;
    }
}

function PickColor(color) {
    var textbox = document.getElementById('tbx_selected_color');
    textbox.value = color;
    AssignColorToTextbox(textbox);
}

// The 216 web-safe colours as swatches.
function ColorSwatches() {
    var steps = ['00', '33', '66', '99', 'CC', 'FF'];
    var html = '<table class="swatches" cellspacing="1">';
    for (var r = 0; r < 6; r++) {
        for (var g = 0; g < 6; g++) {
            if (g % 3 == 0) html += '<tr>';
            for (var b = 0; b < 6; b++) {
                var color = '#' + steps[r] + steps[g] + steps[b];
                html += '<td><input type="button" style="background-color:' + color + ';width:12px;height:12px;border:0;padding:0"'
                    + ' title="' + color + '" onclick="PickColor(\'' + color + '\')" /></td>';
            }
            if (g % 3 == 2) html += '</tr>';
        }
    }
    document.write(html + '</table>');
}
