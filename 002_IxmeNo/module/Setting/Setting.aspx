<%@ Page Language="C#" MasterPageFile="~/CAS.Master" AutoEventWireup="true" Inherits="IxmeNo.Setting" %>
<asp:Content ID="SettingContent" ContentPlaceHolderID="Content" runat="server">
    <script type="text/javascript" src="../../scripts/options.js"></script>
    <asp:HiddenField ID="saveFlag" runat="server" />
    <asp:Label ID="lbl_settings_title" runat="server" Text="Other Settings" />
    <table>
        <tr>
            <td><asp:Label ID="lbl_settings_no1" runat="server" Text="1." /></td>
            <td><asp:Label ID="lbl_settings_rowsperpage" runat="server" Text="Rows per page" /></td>
            <td><asp:TextBox ID="tbx_rowsperpage" runat="server" MaxLength="3" /></td>
        </tr>
        <tr>
            <td><asp:Label ID="lbl_settings_no2" runat="server" Text="2." /></td>
            <td><asp:Label ID="lbl_settings_currency" runat="server" Text="Currency" /></td>
            <td><asp:TextBox ID="tbx_currency" runat="server" /></td>
        </tr>
        <tr>
            <td></td>
            <td><asp:Label ID="lbl_settings_decimal" runat="server" Text="Decimal places" /></td>
            <td>
                <asp:DropDownList ID="ddl_decimal" runat="server">
                    <asp:ListItem>0</asp:ListItem>
                    <asp:ListItem>1</asp:ListItem>
                    <asp:ListItem>2</asp:ListItem>
                    <asp:ListItem>3</asp:ListItem>
                </asp:DropDownList>
            </td>
        </tr>
    </table>
    <asp:Button ID="btn_settings_ok" runat="server" Text="OK" OnClick="btn_settings_ok_Click" />
    <asp:Button ID="btn_settings_cancel" runat="server" Text="Cancel" OnClick="btn_settings_cancel_Click" />
    <asp:Button ID="btn_settings_apply" runat="server" Text="Apply" OnClick="btn_settings_apply_Click" />
</asp:Content>
