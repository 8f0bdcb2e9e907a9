<%@ Page Language="C#" MasterPageFile="~/CAS.Master" AutoEventWireup="true" Inherits="IxmeNo.ChargeTable_LeadingDigits" Title="Leading Digits" %>
<asp:Content ID="LeadingDigitsContent" ContentPlaceHolderID="Content" runat="server">
    <asp:HiddenField ID="saveFlag" runat="server" />
    <asp:Label ID="lbl_leadingnumber_pbx_title" runat="server" Text="PBX" />
    <asp:Label ID="lbl_leadingnumber_pbx" runat="server" />
    <div class="buttons">
        <asp:Button ID="btn_leadingdigit_top_ok" runat="server" Text="OK" OnClick="btn_leadingdigit_ok_Click" />
        <asp:Button ID="btn_leadingdigit_top_cancel" runat="server" Text="Cancel" OnClick="btn_leadingdigit_cancel_Click" />
        <asp:Button ID="btn_leadingdigit_top_apply" runat="server" Text="Apply" OnClick="btn_leadingdigit_apply_Click" />
    </div>
    <ix:GridView ID="dgv_leadingdigit" runat="server" CssClass="grid" AutoGenerateColumns="false" AllowPaging="true" PageSize="20"
        OnPageIndexChanging="dgv_leadingnumber_pageIndexChanging" OnDataBound="dgv_leadingdigit_DataBound">
        <PagerSettings Position="TopAndBottom" />
        <PagerTemplate>
            <asp:LinkButton ID="GridView_Previous" runat="server" CommandName="Page" CommandArgument="Prev" />
            <asp:LinkButton ID="GridView_Next" runat="server" CommandName="Page" CommandArgument="Next" />
        </PagerTemplate>
        <Columns>
            <asp:BoundField DataField="location_number" HeaderText="Location" />
            <asp:TemplateField HeaderText="Leading Digits">
                <ItemTemplate><asp:TextBox ID="txt_leadingnumber" runat="server" Text='<%# Eval("leading_number") %>' onchange="SetSaveFlag();" /></ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </ix:GridView>
    <div class="buttons">
        <asp:Button ID="btn_leadingdigit_bottom_ok" runat="server" Text="OK" OnClick="btn_leadingdigit_ok_Click" />
        <asp:Button ID="btn_leadingdigit_bottom_cancel" runat="server" Text="Cancel" OnClick="btn_leadingdigit_cancel_Click" />
        <asp:Button ID="btn_leadingdigit_bottom_apply" runat="server" Text="Apply" OnClick="btn_leadingdigit_apply_Click" />
    </div>
</asp:Content>
