<%@ Page Language="C#" MasterPageFile="~/CAS.Master" AutoEventWireup="true" Inherits="IxmeNo.HolidayTable" Title="Holiday Table" %>
<asp:Content ID="HolidayTableContent" ContentPlaceHolderID="Content" runat="server">
    <script type="text/javascript" src="../../scripts/callcharge.js"></script>
    <asp:HiddenField ID="saveFlag" runat="server" />
    <asp:Label ID="lbl_holidaytable_pbxtitle" runat="server" Text="PBX" />
    <asp:Label ID="lbl_holidaytable_pbx" runat="server" />
    <ix:GridView ID="dgv_holidaytable" runat="server" CssClass="grid" AutoGenerateColumns="false">
        <Columns>
            <asp:BoundField DataField="Number" HeaderText="No." />
            <asp:TemplateField HeaderText="Enable">
                <ItemTemplate><asp:CheckBox ID="chk_holiday_enable" runat="server" onclick="SetSaveFlag();" /></ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField HeaderText="Start (Day/Month)">
                <ItemTemplate>
                    <asp:DropDownList ID="ddl_holiday_startday" runat="server" onchange="SetSaveFlag();" /> /
                    <asp:DropDownList ID="ddl_holiday_startmonth" runat="server" onchange="SetSaveFlag();" />
                </ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField HeaderText="End (Day/Month)">
                <ItemTemplate>
                    <asp:DropDownList ID="ddl_holiday_endday" runat="server" onchange="SetSaveFlag();" /> /
                    <asp:DropDownList ID="ddl_holiday_endmonth" runat="server" onchange="SetSaveFlag();" />
                </ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </ix:GridView>
    <div class="buttons">
        <asp:Button ID="btn_holidaytable_ok" runat="server" Text="OK" OnClick="btn_holidaytable_ok_Click" />
        <asp:Button ID="btn_holidaytable_cancel" runat="server" Text="Cancel" OnClick="btn_holidaytable_cancel_Click" />
        <asp:Button ID="btn_holidaytable_apply" runat="server" Text="Apply" OnClick="btn_holidaytable_apply_Click" />
        <input type="button" id="btn_holidaytable_import" runat="server" value="Import" />
    </div>
</asp:Content>
