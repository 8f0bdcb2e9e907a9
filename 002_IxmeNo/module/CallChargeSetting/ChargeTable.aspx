<%@ Page Language="C#" MasterPageFile="~/CAS.Master" AutoEventWireup="true" Inherits="IxmeNo.ChargeTable" Title="Charge Table" %>
<asp:Content ID="ChargeTableContent" ContentPlaceHolderID="Content" runat="server">
    <script type="text/javascript" src="../../scripts/callcharge.js"></script>
    <script type="text/javascript">
        function ChargeTablePostBack(kind) { if (kind == 'table') { <%= strFuncTable %>; } else { <%= strFuncOPE %>; } }
        function LeadingDigitsPostBack() { <%= strFuncLeadingDigits %>; }
    </script>
    <asp:HiddenField ID="saveFlag" runat="server" />
    <asp:HiddenField ID="selectedTable" runat="server" />
    <asp:HiddenField ID="hidden_table" runat="server" />
    <asp:HiddenField ID="hidden_ope" runat="server" />
    <asp:Label ID="lbl_chargetable_pbxtitle" runat="server" Text="PBX" />
    <asp:Label ID="lbl_chargetable_pbx" runat="server" />
    <asp:Label ID="lbl_chargetable_tabletitle" runat="server" Text="Table" />
    <asp:DropDownList ID="ddl_chargetable_table" runat="server" OnSelectedIndexChanged="ddl_chargetable_table_SelectedIndexChanged" />
    <asp:Label ID="lbl_chargetable_opetitle" runat="server" Text="OPE" />
    <asp:DropDownList ID="ddl_chargetable_ope" runat="server" OnSelectedIndexChanged="ddl_chargetable_ope_SelectedIndexChanged" />
    <asp:LinkButton ID="lb_leadingnumber" runat="server" Text="Leading Digits" OnClick="lb_leadingnumber_Click" />
    <div class="buttons">
        <asp:Button ID="btn_chargetable_top_ok" runat="server" Text="OK" OnClick="btn_chargetable_ok_Click" />
        <asp:Button ID="btn_chargetable_top_cancel" runat="server" Text="Cancel" OnClick="btn_chargetable_cancel_Click" />
        <asp:Button ID="btn_chargetable_top_apply" runat="server" Text="Apply" OnClick="btn_chargetable_apply_Click" />
        <asp:Button ID="btn_chargetable_top_copy" runat="server" Text="Copy" OnClick="btn_chargetable_copy_Click" />
        <asp:Button ID="btn_chargetable_top_export" runat="server" Text="Export" OnClick="btn_chargetable_export_Click" />
        <input type="button" id="btn_chargetable_top_import" runat="server" value="Import" />
    </div>
    <ix:GridView ID="dgv_chargetable" runat="server" CssClass="grid" AutoGenerateColumns="false" AllowPaging="true" PageSize="20"
        OnPageIndexChanging="dgv_chargetable_PageIndexChanging" OnDataBound="dgv_chargetable_DataBound" OnRowDataBound="dgv_chargetable_RowDataBound">
        <PagerSettings Position="TopAndBottom" />
        <PagerTemplate>
            <asp:LinkButton ID="GridView_Previous" runat="server" CommandName="Page" CommandArgument="Prev" />
            <asp:LinkButton ID="GridView_Next" runat="server" CommandName="Page" CommandArgument="Next" />
        </PagerTemplate>
        <Columns>
            <asp:BoundField DataField="Location_Number" HeaderText="Location" />
            <asp:BoundField DataField="Leading_Number" HeaderText="Leading Digits" />
            <asp:TemplateField HeaderText="Flat Charge">
                <ItemTemplate><asp:TextBox ID="txt_flatcharge" runat="server" Text='<%# Eval("Flat_Charge") %>' onchange="SetSaveFlag();" /></ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField HeaderText="Flat Charge Duration (sec)">
                <ItemTemplate><asp:TextBox ID="txt_flatcharge_duration" runat="server" Text='<%# Eval("Flat_Charge_Duration") %>' onchange="SetSaveFlag();" /></ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField HeaderText="Unit Charge">
                <ItemTemplate><asp:TextBox ID="txt_unitcharge" runat="server" Text='<%# Eval("Unit_Charge") %>' onchange="SetSaveFlag();" /></ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField HeaderText="Unit Charge Duration (sec)">
                <ItemTemplate><asp:TextBox ID="txt_unitcharge_duration" runat="server" Text='<%# Eval("Unit_Charge_Duration") %>' onchange="SetSaveFlag();" /></ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </ix:GridView>
    <div class="buttons">
        <asp:Button ID="btn_chargetable_bottom_ok" runat="server" Text="OK" OnClick="btn_chargetable_ok_Click" />
        <asp:Button ID="btn_chargetable_bottom_cancel" runat="server" Text="Cancel" OnClick="btn_chargetable_cancel_Click" />
        <asp:Button ID="btn_chargetable_bottom_apply" runat="server" Text="Apply" OnClick="btn_chargetable_apply_Click" />
        <asp:Button ID="btn_chargetable_bottom_copy" runat="server" Text="Copy" OnClick="btn_chargetable_copy_Click" />
        <asp:Button ID="btn_chargetable_bottom_export" runat="server" Text="Export" OnClick="btn_chargetable_export_Click" />
        <input type="button" id="btn_chargetable_bottom_import" runat="server" value="Import" />
    </div>
</asp:Content>
