<%@ Page Language="C#" MasterPageFile="~/CAS.Master" AutoEventWireup="true" Inherits="IxmeNo.CO" Title="CO" %>
<asp:Content ID="COContent" ContentPlaceHolderID="Content" runat="server">
    <asp:HiddenField ID="saveFlag" runat="server" />
    <asp:Label ID="lbl_co_pbxtitle" runat="server" Text="PBX" />
    <asp:Label ID="lbl_co_pbx" runat="server" />
    <div class="buttons">
        <asp:Button ID="btn_co_top_ok" runat="server" Text="OK" OnClick="btn_co_ok_Click" />
        <asp:Button ID="btn_co_top_cancel" runat="server" Text="Cancel" OnClick="btn_co_cancel_Click" />
        <asp:Button ID="btn_co_top_apply" runat="server" Text="Apply" OnClick="btn_co_apply_Click" />
    </div>
    <ix:GridView ID="dgv_co" runat="server" CssClass="grid" AutoGenerateColumns="false" AllowPaging="true" PageSize="10"
        OnPageIndexChanging="dgv_co_PageIndexChanging" OnDataBound="dgv_co_DataBound">
        <PagerSettings Position="TopAndBottom" />
        <PagerTemplate>
            <asp:LinkButton ID="GridView_Previous" runat="server" CommandName="Page" CommandArgument="Prev" />
            <asp:LinkButton ID="GridView_Next" runat="server" CommandName="Page" CommandArgument="Next" />
        </PagerTemplate>
        <Columns>
            <asp:BoundField DataField="CO" HeaderText="CO" />
            <asp:TemplateField HeaderText="Charge Calculation">
                <ItemTemplate><asp:CheckBox ID="chkChargeCalc" runat="server" Checked='<%# IsActive(Eval("Charge_Calculation")) %>' onclick="SetSaveFlag();" /></ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField HeaderText="Table">
                <ItemTemplate><asp:DropDownList ID="ddl_co_table" runat="server" onchange="SetSaveFlag();" /></ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </ix:GridView>
    <div class="buttons">
        <asp:Button ID="btn_co_bottom_ok" runat="server" Text="OK" OnClick="btn_co_ok_Click" />
        <asp:Button ID="btn_co_bottom_cancel" runat="server" Text="Cancel" OnClick="btn_co_cancel_Click" />
        <asp:Button ID="btn_co_bottom_apply" runat="server" Text="Apply" OnClick="btn_co_apply_Click" />
    </div>
</asp:Content>
