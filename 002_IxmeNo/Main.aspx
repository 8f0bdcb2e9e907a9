<%@ Page Language="C#" MasterPageFile="~/CAS.Master" AutoEventWireup="true" Inherits="IxmeNo.Main" Title="Filter" %>
<asp:Content ID="MainContent" ContentPlaceHolderID="Content" runat="server">
    <table class="filter">
        <tr>
            <td><asp:Label ID="lbl_f_pbx" runat="server" Text="PBX:" /></td>
            <td><asp:DropDownList ID="ddl_main_pbx" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddl_main_pbx_SelectedIndexChanged" /></td>
            <td><asp:Label ID="lbl_f_callType" runat="server" Text="Call Type:" /></td>
            <td><asp:DropDownList ID="ddl_main_calltype" runat="server" /></td>
        </tr>
        <tr>
            <td><asp:Label ID="lbl_f_sectionName" runat="server" Text="Section:" /></td>
            <td><asp:DropDownList ID="ddl_main_section" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddl_main_section_SelectedIndexChanged" /></td>
            <td><asp:Label ID="lbl_f_startDate" runat="server" Text="Start Date:" /></td>
            <td class="date">
                <input type="checkbox" id="chk_startdate" runat="server" />
                <input type="text" id="tbx_startdate0" runat="server" size="4" disabled="disabled" /><asp:Label ID="lbl_dateseparator1" runat="server" /><input type="text" id="tbx_startdate1" runat="server" size="4" disabled="disabled" /><asp:Label ID="lbl_dateseparator2" runat="server" /><input type="text" id="tbx_startdate2" runat="server" size="4" disabled="disabled" />
                <img id="img_main_startdate" runat="server" src="~/images/calendar.png" alt="" class="calendar_icon" />
            </td>
        </tr>
        <tr>
            <td><asp:Label ID="lbl_f_extensions" runat="server" Text="Extension:" /></td>
            <td><asp:DropDownList ID="ddl_main_extension" runat="server" /></td>
            <td><asp:Label ID="lbl_f_endDate" runat="server" Text="End Date:" /></td>
            <td class="date">
                <input type="checkbox" id="chk_enddate" runat="server" />
                <input type="text" id="tbx_enddate0" runat="server" size="4" disabled="disabled" /><asp:Label ID="lbl_dateseparator3" runat="server" /><input type="text" id="tbx_enddate1" runat="server" size="4" disabled="disabled" /><asp:Label ID="lbl_dateseparator4" runat="server" /><input type="text" id="tbx_enddate2" runat="server" size="4" disabled="disabled" />
                <img id="img_main_enddate" runat="server" src="~/images/calendar.png" alt="" class="calendar_icon" />
            </td>
        </tr>
        <tr>
            <td colspan="4" class="buttons">
                <asp:Button ID="btn_main_search" runat="server" Text="Search" OnClick="btn_main_search_Click" />
                <asp:Button ID="btn_main_clear" runat="server" Text="Clear" OnClick="btn_main_clear_Click" />
            </td>
        </tr>
    </table>
    <asp:Label ID="lbl_0_records_msg" runat="server" Visible="false" CssClass="message" />
    <table id="main_table" runat="server" class="result" visible="false">
        <tr><td>
            <asp:Panel ID="p_top_button" runat="server" CssClass="buttons">
                <asp:Button ID="btn_main_top_export" runat="server" Text="Export to CSV" OnClick="btn_main_export_Click" />
                <asp:Button ID="btn_main_top_print" runat="server" Text="Print" OnClick="btn_main_print_Click" />
                <asp:Button ID="btn_main_top_delete" runat="server" Text="Delete" OnClick="btn_main_delete_Click" />
            </asp:Panel>
        </td></tr>
        <tr><td>
            <asp:Label ID="lbl_main_totaltitle" runat="server" Text="Total Call Charge:" />
            <asp:Label ID="lbl_main_total" runat="server" />
            <asp:Label ID="lbl_main_top_rowcount" runat="server" CssClass="rowcount" />
        </td></tr>
        <tr><td>
            <ix:GridView ID="dgv_filter" runat="server" AutoGenerateColumns="false" AllowPaging="true" CssClass="grid"
                OnPageIndexChanging="dgv_filter_pageIndexChanging" OnPreRender="dgv_filter_PreRender" OnDataBound="dgv_filter_DataBound">
                <PagerSettings Position="TopAndBottom" />
                <PagerTemplate>
                    <asp:LinkButton ID="GridView_Previous" runat="server" CommandName="Page" CommandArgument="Prev" />
                    <asp:LinkButton ID="GridView_Next" runat="server" CommandName="Page" CommandArgument="Next" />
                </PagerTemplate>
                <Columns>
                    <asp:BoundField DataField="call_type" HeaderText="Call Type" />
                    <asp:BoundField DataField="datetime" HeaderText="Date/Time" />
                    <asp:BoundField DataField="ext" HeaderText="Extension" />
                    <asp:BoundField DataField="co" HeaderText="CO" />
                    <asp:BoundField DataField="phone_name_number" HeaderText="Phone Name/Number" />
                    <asp:BoundField DataField="ring" HeaderText="Ring" />
                    <asp:BoundField DataField="duration" HeaderText="Duration" />
                    <asp:BoundField DataField="call_charges" HeaderText="Charges" />
                    <asp:BoundField DataField="acc_code" HeaderText="Account Code" />
                    <asp:BoundField DataField="cd" HeaderText="CD" />
                    <asp:BoundField DataField="pbx_number" HeaderText="PBX" />
                    <asp:BoundField DataField="section" HeaderText="Section" />
                </Columns>
            </ix:GridView>
        </td></tr>
        <tr><td>
            <asp:Label ID="lbl_main_bottom_rowcount" runat="server" CssClass="rowcount" />
            <asp:Panel ID="p_bottom_button" runat="server" CssClass="buttons">
                <asp:Button ID="btn_main_bottom_export" runat="server" Text="Export to CSV" OnClick="btn_main_export_Click" />
                <asp:Button ID="btn_main_bottom_print" runat="server" Text="Print" OnClick="btn_main_print_Click" />
                <asp:Button ID="btn_main_bottom_delete" runat="server" Text="Delete" OnClick="btn_main_delete_Click" />
            </asp:Panel>
        </td></tr>
    </table>
    <asp:Literal ID="Literal1" runat="server" />
</asp:Content>
