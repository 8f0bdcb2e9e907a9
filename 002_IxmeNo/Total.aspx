<%@ Page Language="C#" MasterPageFile="~/CAS.Master" AutoEventWireup="true" Inherits="IxmeNo.Total" Title="Total" %>
<asp:Content ID="TotalContent" ContentPlaceHolderID="Content" runat="server">
    <table class="filter">
        <tr>
            <td><asp:Label ID="lbl_t_pbx_title" runat="server" Text="PBX:" /></td>
            <td><asp:DropDownList ID="ddl_total_pbx" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddl_total_pbx_SelectedIndexChanged" /></td>
            <td><asp:Label ID="lbl_t_startdate_title" runat="server" Text="Start Date:" /></td>
            <td class="date">
                <input type="checkbox" id="chk_tot_startdate" runat="server" />
                <input type="text" id="tbx_tot_startdate0" runat="server" size="4" disabled="disabled" /><asp:Label ID="lbl_dateseparator1" runat="server" />
                <input type="text" id="tbx_tot_startdate1" runat="server" size="4" disabled="disabled" /><asp:Label ID="lbl_dateseparator2" runat="server" />
                <input type="text" id="tbx_tot_startdate2" runat="server" size="4" disabled="disabled" />
                <img id="img_t_cal_start" runat="server" src="~/images/calendar.png" alt="" class="calendar_icon" />
            </td>
        </tr>
        <tr>
            <td><asp:Label ID="lbl_t_pbx_section" runat="server" Text="Section:" /></td>
            <td><asp:DropDownList ID="ddl_total_section" runat="server" /></td>
            <td><asp:Label ID="lbl_t_enddate_title" runat="server" Text="End Date:" /></td>
            <td class="date">
                <input type="checkbox" id="chk_tot_enddate" runat="server" />
                <input type="text" id="tbx_tot_enddate0" runat="server" size="4" disabled="disabled" /><asp:Label ID="lbl_dateseparator3" runat="server" />
                <input type="text" id="tbx_tot_enddate1" runat="server" size="4" disabled="disabled" /><asp:Label ID="lbl_dateseparator4" runat="server" />
                <input type="text" id="tbx_tot_enddate2" runat="server" size="4" disabled="disabled" />
                <img id="img_t_cal_end" runat="server" src="~/images/calendar.png" alt="" class="calendar_icon" />
            </td>
        </tr>
        <tr>
            <td colspan="4" class="buttons">
                <asp:Button ID="btn_t_apply" runat="server" Text="Apply" OnClick="btn_t_apply_Click" />
                <asp:Button ID="btn_t_clear" runat="server" Text="Clear" OnClick="btn_t_clear_Click" />
            </td>
        </tr>
    </table>
    <table id="total_table" runat="server" class="result">
        <tr><td>
            <asp:Panel ID="p_top_button" runat="server" CssClass="buttons">
                <asp:Button ID="btn_total_top_export" runat="server" Text="Export to CSV" OnClick="btn_total_export_Click" />
                <asp:Button ID="btn_total_top_print" runat="server" Text="Print" OnClick="btn_total_print_Click" />
            </asp:Panel>
        </td></tr>
        <tr><td><asp:Panel ID="pnl_total" runat="server" /></td></tr>
        <tr><td>
            <asp:Panel ID="p_bottom_button" runat="server" CssClass="buttons">
                <asp:Button ID="btn_total_bottom_export" runat="server" Text="Export to CSV" OnClick="btn_total_export_Click" />
                <asp:Button ID="btn_total_bottom_print" runat="server" Text="Print" OnClick="btn_total_print_Click" />
            </asp:Panel>
        </td></tr>
    </table>
</asp:Content>
