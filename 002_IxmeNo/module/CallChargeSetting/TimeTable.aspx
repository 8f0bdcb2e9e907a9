<%@ Page Language="C#" MasterPageFile="~/CAS.Master" AutoEventWireup="true" Inherits="IxmeNo.TimeTable" Title="Time Table" %>
<asp:Content ID="TimeTableContent" ContentPlaceHolderID="Content" runat="server">
    <script type="text/javascript" src="../../scripts/callcharge.js"></script>
    <asp:HiddenField ID="saveFlag" runat="server" />
    <asp:Label ID="lbl_timetable_pbxtitle" runat="server" Text="PBX" />
    <asp:Label ID="lbl_timetable_pbx" runat="server" />
    <asp:Label ID="lbl_timetable_tabletitle" runat="server" Text="Table" />
    <asp:DropDownList ID="ddl_timetable_table" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddl_timetable_table_SelectedIndexChanged" />
    <asp:LinkButton ID="lb_timesetting" runat="server" Text="Time Setting" OnClick="lb_timesetting_Click" />
    <div class="buttons">
        <input type="button" id="btn_peak_color" runat="server" value="Peak" />
        <input type="button" id="btn_offpeak_color" runat="server" value="Off Peak" />
        <input type="button" id="btn_economy_color" runat="server" value="Economy" />
    </div>
    <ix:GridView ID="dgv_timetable" runat="server" CssClass="grid" AutoGenerateColumns="true" OnRowDataBound="dgv_timetable_RowDataBound" />
    <div class="buttons">
        <asp:Button ID="btn_timetable_ok" runat="server" Text="OK" OnClick="btn_timetable_ok_Click" />
        <asp:Button ID="btn_timetable_cancel" runat="server" Text="Cancel" OnClick="btn_timetable_cancel_Click" />
        <asp:Button ID="btn_timetable_apply" runat="server" Text="Apply" OnClick="btn_timetable_apply_Click" />
        <input type="button" id="btn_timetable_copy" runat="server" value="Copy" />
        <asp:Button ID="btn_timetable_export" runat="server" Text="Export" OnClick="btn_timetable_export_Click" />
        <input type="button" id="btn_timetable_import" runat="server" value="Import" />
    </div>
</asp:Content>
