<%@ Page Language="C#" MasterPageFile="~/CAS.Master" AutoEventWireup="true" Inherits="IxmeNo.Options" Title="Options" %>
<asp:Content ID="OptionsContent" ContentPlaceHolderID="Content" runat="server">
    <table class="options">
        <tr><td><asp:Label ID="lbl_options_no1" runat="server" Text="1." /></td>
            <td><asp:LinkButton ID="lb_options_callchargesettings" runat="server" Text="Call Charge Settings" PostBackUrl="~/module/CallChargeSetting/CallChargeSetting.aspx" /></td></tr>
        <tr><td><asp:Label ID="lbl_options_no2" runat="server" Text="2." /></td>
            <td><asp:LinkButton ID="lb_options_contactlist" runat="server" Text="Contact List Upload" PostBackUrl="~/module/ContactList/UploadContactList.aspx" /></td></tr>
        <tr><td><asp:Label ID="lbl_options_no3" runat="server" Text="3." /></td>
            <td><asp:LinkButton ID="lb_options_othersettings" runat="server" Text="Other Settings" PostBackUrl="~/module/Setting/Setting.aspx" /></td></tr>
    </table>
</asp:Content>
