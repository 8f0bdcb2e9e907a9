<%@ Page Language="C#" MasterPageFile="~/CAS.Master" AutoEventWireup="true" Inherits="IxmeNo.TimeTable_TimeSetting" Title="Time Setting" %>
<asp:Content ID="TimeSettingContent" ContentPlaceHolderID="Content" runat="server">
    <script type="text/javascript" src="../../scripts/callcharge.js"></script>
    <asp:HiddenField ID="localSaveFlag" runat="server" />
    <asp:HiddenField ID="saveFlag" runat="server" />
    <asp:Label ID="lbl_timesetting_pbxtitle" runat="server" Text="PBX" />
    <asp:Label ID="lbl_timesetting_pbx" runat="server" />
    <asp:Label ID="lbl_timesetting_tabletitle" runat="server" Text="Table" />
    <asp:Label ID="lbl_timesetting_table" runat="server" />
    <div class="buttons">
        <asp:LinkButton ID="lb_timesetting_am" runat="server" Text="AM" Enabled="false" OnClick="lb_timesetting_am_Click" />
        <asp:LinkButton ID="lb_timesetting_pm" runat="server" Text="PM" OnClick="lb_timesetting_pm_Click" />
        <asp:Label ID="lbl_timesetting_ope_legend" runat="server" Text="O: Off Peak, P: Peak, E: Economy" />
    </div>
    <ix:GridView ID="dgv_timesetting_am" runat="server" CssClass="grid" AutoGenerateColumns="false" OnRowDataBound="dgv_timesetting_RowDataBound">
        <Columns>
            <asp:BoundField DataField="Day" HeaderText="Day" />
            <asp:TemplateField><ItemTemplate><asp:DropDownList ID="ddl_timesetting_ope0" runat="server" SelectedIndex='<%# GetOPE(Convert.ToString(Eval("0"))) %>' onchange="SetSaveFlag();"><asp:ListItem>O</asp:ListItem><asp:ListItem>P</asp:ListItem><asp:ListItem>E</asp:ListItem></asp:DropDownList></ItemTemplate></asp:TemplateField>
            <asp:TemplateField><ItemTemplate><asp:DropDownList ID="ddl_timesetting_ope1" runat="server" SelectedIndex='<%# GetOPE(Convert.ToString(Eval("1"))) %>' onchange="SetSaveFlag();"><asp:ListItem>O</asp:ListItem><asp:ListItem>P</asp:ListItem><asp:ListItem>E</asp:ListItem></asp:DropDownList></ItemTemplate></asp:TemplateField>
            <asp:TemplateField><ItemTemplate><asp:DropDownList ID="ddl_timesetting_ope2" runat="server" SelectedIndex='<%# GetOPE(Convert.ToString(Eval("2"))) %>' onchange="SetSaveFlag();"><asp:ListItem>O</asp:ListItem><asp:ListItem>P</asp:ListItem><asp:ListItem>E</asp:ListItem></asp:DropDownList></ItemTemplate></asp:TemplateField>
            <asp:TemplateField><ItemTemplate><asp:DropDownList ID="ddl_timesetting_ope3" runat="server" SelectedIndex='<%# GetOPE(Convert.ToString(Eval("3"))) %>' onchange="SetSaveFlag();"><asp:ListItem>O</asp:ListItem><asp:ListItem>P</asp:ListItem><asp:ListItem>E</asp:ListItem></asp:DropDownList></ItemTemplate></asp:TemplateField>
            <asp:TemplateField><ItemTemplate><asp:DropDownList ID="ddl_timesetting_ope4" runat="server" SelectedIndex='<%# GetOPE(Convert.ToString(Eval("4"))) %>' onchange="SetSaveFlag();"><asp:ListItem>O</asp:ListItem><asp:ListItem>P</asp:ListItem><asp:ListItem>E</asp:ListItem></asp:DropDownList></ItemTemplate></asp:TemplateField>
            <asp:TemplateField><ItemTemplate><asp:DropDownList ID="ddl_timesetting_ope5" runat="server" SelectedIndex='<%# GetOPE(Convert.ToString(Eval("5"))) %>' onchange="SetSaveFlag();"><asp:ListItem>O</asp:ListItem><asp:ListItem>P</asp:ListItem><asp:ListItem>E</asp:ListItem></asp:DropDownList></ItemTemplate></asp:TemplateField>
            <asp:TemplateField><ItemTemplate><asp:DropDownList ID="ddl_timesetting_ope6" runat="server" SelectedIndex='<%# GetOPE(Convert.ToString(Eval("6"))) %>' onchange="SetSaveFlag();"><asp:ListItem>O</asp:ListItem><asp:ListItem>P</asp:ListItem><asp:ListItem>E</asp:ListItem></asp:DropDownList></ItemTemplate></asp:TemplateField>
            <asp:TemplateField><ItemTemplate><asp:DropDownList ID="ddl_timesetting_ope7" runat="server" SelectedIndex='<%# GetOPE(Convert.ToString(Eval("7"))) %>' onchange="SetSaveFlag();"><asp:ListItem>O</asp:ListItem><asp:ListItem>P</asp:ListItem><asp:ListItem>E</asp:ListItem></asp:DropDownList></ItemTemplate></asp:TemplateField>
            <asp:TemplateField><ItemTemplate><asp:DropDownList ID="ddl_timesetting_ope8" runat="server" SelectedIndex='<%# GetOPE(Convert.ToString(Eval("8"))) %>' onchange="SetSaveFlag();"><asp:ListItem>O</asp:ListItem><asp:ListItem>P</asp:ListItem><asp:ListItem>E</asp:ListItem></asp:DropDownList></ItemTemplate></asp:TemplateField>
            <asp:TemplateField><ItemTemplate><asp:DropDownList ID="ddl_timesetting_ope9" runat="server" SelectedIndex='<%# GetOPE(Convert.ToString(Eval("9"))) %>' onchange="SetSaveFlag();"><asp:ListItem>O</asp:ListItem><asp:ListItem>P</asp:ListItem><asp:ListItem>E</asp:ListItem></asp:DropDownList></ItemTemplate></asp:TemplateField>
            <asp:TemplateField><ItemTemplate><asp:DropDownList ID="ddl_timesetting_ope10" runat="server" SelectedIndex='<%# GetOPE(Convert.ToString(Eval("10"))) %>' onchange="SetSaveFlag();"><asp:ListItem>O</asp:ListItem><asp:ListItem>P</asp:ListItem><asp:ListItem>E</asp:ListItem></asp:DropDownList></ItemTemplate></asp:TemplateField>
            <asp:TemplateField><ItemTemplate><asp:DropDownList ID="ddl_timesetting_ope11" runat="server" SelectedIndex='<%# GetOPE(Convert.ToString(Eval("11"))) %>' onchange="SetSaveFlag();"><asp:ListItem>O</asp:ListItem><asp:ListItem>P</asp:ListItem><asp:ListItem>E</asp:ListItem></asp:DropDownList></ItemTemplate></asp:TemplateField>
        </Columns>
    </ix:GridView>
    <ix:GridView ID="dgv_timesetting_pm" runat="server" CssClass="grid" AutoGenerateColumns="false" OnRowDataBound="dgv_timesetting_RowDataBound" Visible="false">
        <Columns>
            <asp:BoundField DataField="Day" HeaderText="Day" />
            <asp:TemplateField><ItemTemplate><asp:DropDownList ID="ddl_timesetting_ope0" runat="server" SelectedIndex='<%# GetOPE(Convert.ToString(Eval("12"))) %>' onchange="SetSaveFlag();"><asp:ListItem>O</asp:ListItem><asp:ListItem>P</asp:ListItem><asp:ListItem>E</asp:ListItem></asp:DropDownList></ItemTemplate></asp:TemplateField>
            <asp:TemplateField><ItemTemplate><asp:DropDownList ID="ddl_timesetting_ope1" runat="server" SelectedIndex='<%# GetOPE(Convert.ToString(Eval("13"))) %>' onchange="SetSaveFlag();"><asp:ListItem>O</asp:ListItem><asp:ListItem>P</asp:ListItem><asp:ListItem>E</asp:ListItem></asp:DropDownList></ItemTemplate></asp:TemplateField>
            <asp:TemplateField><ItemTemplate><asp:DropDownList ID="ddl_timesetting_ope2" runat="server" SelectedIndex='<%# GetOPE(Convert.ToString(Eval("14"))) %>' onchange="SetSaveFlag();"><asp:ListItem>O</asp:ListItem><asp:ListItem>P</asp:ListItem><asp:ListItem>E</asp:ListItem></asp:DropDownList></ItemTemplate></asp:TemplateField>
            <asp:TemplateField><ItemTemplate><asp:DropDownList ID="ddl_timesetting_ope3" runat="server" SelectedIndex='<%# GetOPE(Convert.ToString(Eval("15"))) %>' onchange="SetSaveFlag();"><asp:ListItem>O</asp:ListItem><asp:ListItem>P</asp:ListItem><asp:ListItem>E</asp:ListItem></asp:DropDownList></ItemTemplate></asp:TemplateField>
            <asp:TemplateField><ItemTemplate><asp:DropDownList ID="ddl_timesetting_ope4" runat="server" SelectedIndex='<%# GetOPE(Convert.ToString(Eval("16"))) %>' onchange="SetSaveFlag();"><asp:ListItem>O</asp:ListItem><asp:ListItem>P</asp:ListItem><asp:ListItem>E</asp:ListItem></asp:DropDownList></ItemTemplate></asp:TemplateField>
            <asp:TemplateField><ItemTemplate><asp:DropDownList ID="ddl_timesetting_ope5" runat="server" SelectedIndex='<%# GetOPE(Convert.ToString(Eval("17"))) %>' onchange="SetSaveFlag();"><asp:ListItem>O</asp:ListItem><asp:ListItem>P</asp:ListItem><asp:ListItem>E</asp:ListItem></asp:DropDownList></ItemTemplate></asp:TemplateField>
            <asp:TemplateField><ItemTemplate><asp:DropDownList ID="ddl_timesetting_ope6" runat="server" SelectedIndex='<%# GetOPE(Convert.ToString(Eval("18"))) %>' onchange="SetSaveFlag();"><asp:ListItem>O</asp:ListItem><asp:ListItem>P</asp:ListItem><asp:ListItem>E</asp:ListItem></asp:DropDownList></ItemTemplate></asp:TemplateField>
            <asp:TemplateField><ItemTemplate><asp:DropDownList ID="ddl_timesetting_ope7" runat="server" SelectedIndex='<%# GetOPE(Convert.ToString(Eval("19"))) %>' onchange="SetSaveFlag();"><asp:ListItem>O</asp:ListItem><asp:ListItem>P</asp:ListItem><asp:ListItem>E</asp:ListItem></asp:DropDownList></ItemTemplate></asp:TemplateField>
            <asp:TemplateField><ItemTemplate><asp:DropDownList ID="ddl_timesetting_ope8" runat="server" SelectedIndex='<%# GetOPE(Convert.ToString(Eval("20"))) %>' onchange="SetSaveFlag();"><asp:ListItem>O</asp:ListItem><asp:ListItem>P</asp:ListItem><asp:ListItem>E</asp:ListItem></asp:DropDownList></ItemTemplate></asp:TemplateField>
            <asp:TemplateField><ItemTemplate><asp:DropDownList ID="ddl_timesetting_ope9" runat="server" SelectedIndex='<%# GetOPE(Convert.ToString(Eval("21"))) %>' onchange="SetSaveFlag();"><asp:ListItem>O</asp:ListItem><asp:ListItem>P</asp:ListItem><asp:ListItem>E</asp:ListItem></asp:DropDownList></ItemTemplate></asp:TemplateField>
            <asp:TemplateField><ItemTemplate><asp:DropDownList ID="ddl_timesetting_ope10" runat="server" SelectedIndex='<%# GetOPE(Convert.ToString(Eval("22"))) %>' onchange="SetSaveFlag();"><asp:ListItem>O</asp:ListItem><asp:ListItem>P</asp:ListItem><asp:ListItem>E</asp:ListItem></asp:DropDownList></ItemTemplate></asp:TemplateField>
            <asp:TemplateField><ItemTemplate><asp:DropDownList ID="ddl_timesetting_ope11" runat="server" SelectedIndex='<%# GetOPE(Convert.ToString(Eval("23"))) %>' onchange="SetSaveFlag();"><asp:ListItem>O</asp:ListItem><asp:ListItem>P</asp:ListItem><asp:ListItem>E</asp:ListItem></asp:DropDownList></ItemTemplate></asp:TemplateField>
        </Columns>
    </ix:GridView>
    <div class="buttons">
        <asp:Button ID="btn_timesetting_save" runat="server" Text="Save" OnClick="btn_timesetting_save_Click" />
        <asp:Button ID="btn_timesetting_cancel" runat="server" Text="Cancel" OnClick="btn_timesetting_cancel_Click" />
        <asp:Button ID="btn_timesetting_copy" runat="server" Text="Copy Day" OnClick="btn_timesetting_copy_Click" />
        <asp:Button ID="btn_timesetting_multisetting" runat="server" Text="Day Multi Setting" OnClick="btn_timesetting_multisetting_Click" />
    </div>
</asp:Content>
