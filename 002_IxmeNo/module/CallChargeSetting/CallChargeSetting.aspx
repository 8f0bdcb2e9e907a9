<%@ Page Language="C#" MasterPageFile="~/CAS.Master" AutoEventWireup="true" Inherits="IxmeNo.CallChargeSetting" Title="Call Charge Settings" %>
<asp:Content ID="CallChargeSettingContent" ContentPlaceHolderID="Content" runat="server">
    <asp:Label ID="lbl_callcharge_pbx" runat="server" Text="PBX" />
    <asp:DropDownList ID="ddl_callcharge_pbx" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddl_callcharge_pbx_SelectedIndexChanged" />
    <asp:LinkButton ID="btn_help" runat="server" Text="Help" OnClick="btn_help_Click" />
    <table class="options">
        <tr><td><asp:Label ID="lbl_callchargesettings_no1" runat="server" Text="1." /></td>
            <td><asp:LinkButton ID="lb_callcharge_co" runat="server" Text="CO" OnClick="lb_callcharge_co_Click" /></td></tr>
        <tr><td><asp:Label ID="lbl_callchargesettings_no2" runat="server" Text="2." /></td>
            <td><asp:LinkButton ID="lb_callcharge_timetable" runat="server" Text="Time Table" OnClick="lb_callcharge_timetable_Click" /></td></tr>
        <tr><td><asp:Label ID="lbl_callchargesettings_no3" runat="server" Text="3." /></td>
            <td><asp:LinkButton ID="lb_callcharge_holidaytable" runat="server" Text="Holiday Table" OnClick="lb_callcharge_holidaytable_Click" /></td></tr>
        <tr><td><asp:Label ID="lbl_callchargesettings_no4" runat="server" Text="4." /></td>
            <td><asp:LinkButton ID="lb_callcharge_chargetable" runat="server" Text="Charge Table" OnClick="lb_callcharge_chargetable_Click" /></td></tr>
    </table>
</asp:Content>
