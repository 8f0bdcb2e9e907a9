<%@ Page Language="C#" MasterPageFile="~/CAS.Master" AutoEventWireup="true" Inherits="IxmeNo.TimeTable_MultiSetting" Title="Day Multi Setting" %>
<asp:Content ID="MultiSettingContent" ContentPlaceHolderID="Content" runat="server">
    <asp:HiddenField ID="saveFlag" runat="server" />
    <asp:HiddenField ID="localSaveFlag" runat="server" />
    <asp:HiddenField ID="timesettingSaveFlag" runat="server" />
    <asp:Label ID="lbl_multisetting_week_title" runat="server" Text="Day" />
    <asp:DropDownList ID="ddl_multisetting_week" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddl_multisetting_week_SelectedIndexChanged" />
    <asp:Label ID="lbl_multisetting_ope_title" runat="server" Text="OPE" />
    <asp:DropDownList ID="ddl_multisetting_ope" runat="server" />
    <ix:GridView ID="dgv_multisetting" runat="server" CssClass="grid" AutoGenerateColumns="false" AllowPaging="true" PageSize="1"
        OnRowDataBound="dg_timesetting_OnDataBound" OnRowCreated="dgv_multisetting_onRowCreated">
        <PagerSettings Visible="false" />
        <Columns>
            <asp:BoundField DataField="Day" HeaderText="Day" />
            <asp:BoundField DataField="0" />
            <asp:BoundField DataField="1" />
            <asp:BoundField DataField="2" />
            <asp:BoundField DataField="3" />
            <asp:BoundField DataField="4" />
            <asp:BoundField DataField="5" />
            <asp:BoundField DataField="6" />
            <asp:BoundField DataField="7" />
            <asp:BoundField DataField="8" />
            <asp:BoundField DataField="9" />
            <asp:BoundField DataField="10" />
            <asp:BoundField DataField="11" />
            <asp:BoundField DataField="12" />
            <asp:BoundField DataField="13" />
            <asp:BoundField DataField="14" />
            <asp:BoundField DataField="15" />
            <asp:BoundField DataField="16" />
            <asp:BoundField DataField="17" />
            <asp:BoundField DataField="18" />
            <asp:BoundField DataField="19" />
            <asp:BoundField DataField="20" />
            <asp:BoundField DataField="21" />
            <asp:BoundField DataField="22" />
            <asp:BoundField DataField="23" />
        </Columns>
    </ix:GridView>
    <table class="grid">
        <tr>
            <td><asp:Label ID="lbl_multisetting_select" runat="server" Text="Select" /></td>
            <td><input type="checkbox" id="chk_multisetting_0" runat="server" onclick="SetSaveFlag();" /></td>
            <td><input type="checkbox" id="chk_multisetting_1" runat="server" onclick="SetSaveFlag();" /></td>
            <td><input type="checkbox" id="chk_multisetting_2" runat="server" onclick="SetSaveFlag();" /></td>
            <td><input type="checkbox" id="chk_multisetting_3" runat="server" onclick="SetSaveFlag();" /></td>
            <td><input type="checkbox" id="chk_multisetting_4" runat="server" onclick="SetSaveFlag();" /></td>
            <td><input type="checkbox" id="chk_multisetting_5" runat="server" onclick="SetSaveFlag();" /></td>
            <td><input type="checkbox" id="chk_multisetting_6" runat="server" onclick="SetSaveFlag();" /></td>
            <td><input type="checkbox" id="chk_multisetting_7" runat="server" onclick="SetSaveFlag();" /></td>
            <td><input type="checkbox" id="chk_multisetting_8" runat="server" onclick="SetSaveFlag();" /></td>
            <td><input type="checkbox" id="chk_multisetting_9" runat="server" onclick="SetSaveFlag();" /></td>
            <td><input type="checkbox" id="chk_multisetting_10" runat="server" onclick="SetSaveFlag();" /></td>
            <td><input type="checkbox" id="chk_multisetting_11" runat="server" onclick="SetSaveFlag();" /></td>
            <td><input type="checkbox" id="chk_multisetting_12" runat="server" onclick="SetSaveFlag();" /></td>
            <td><input type="checkbox" id="chk_multisetting_13" runat="server" onclick="SetSaveFlag();" /></td>
            <td><input type="checkbox" id="chk_multisetting_14" runat="server" onclick="SetSaveFlag();" /></td>
            <td><input type="checkbox" id="chk_multisetting_15" runat="server" onclick="SetSaveFlag();" /></td>
            <td><input type="checkbox" id="chk_multisetting_16" runat="server" onclick="SetSaveFlag();" /></td>
            <td><input type="checkbox" id="chk_multisetting_17" runat="server" onclick="SetSaveFlag();" /></td>
            <td><input type="checkbox" id="chk_multisetting_18" runat="server" onclick="SetSaveFlag();" /></td>
            <td><input type="checkbox" id="chk_multisetting_19" runat="server" onclick="SetSaveFlag();" /></td>
            <td><input type="checkbox" id="chk_multisetting_20" runat="server" onclick="SetSaveFlag();" /></td>
            <td><input type="checkbox" id="chk_multisetting_21" runat="server" onclick="SetSaveFlag();" /></td>
            <td><input type="checkbox" id="chk_multisetting_22" runat="server" onclick="SetSaveFlag();" /></td>
            <td><input type="checkbox" id="chk_multisetting_23" runat="server" onclick="SetSaveFlag();" /></td>
        </tr>
    </table>
    <div class="buttons">
        <asp:Button ID="btn_multisetting_ok" runat="server" Text="OK" OnClick="btn_multisetting_ok_Click" />
        <asp:Button ID="btn_multisetting_cancel" runat="server" Text="Cancel" OnClick="btn_multisetting_cancel_Click" />
    </div>
</asp:Content>
