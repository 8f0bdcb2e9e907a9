<%@ Page Language="C#" MasterPageFile="~/CAS.Master" AutoEventWireup="true" Inherits="IxmeNo.UploadContactList" %>
<asp:Content ID="ContactListContent" ContentPlaceHolderID="Content" runat="server">
    <asp:Label ID="lbl_contactlist_description" runat="server" Text="Upload a contact list (CSV) for each PBX." /><br />
    <asp:Label ID="lbl_contactlist_description2" runat="server" Text="Delete the contact list of a PBX before uploading a new one." />
    <asp:Panel ID="pnl_contactlist" runat="server">
        <table>
            <tr>
                <th><asp:Label ID="lbl_contactlist_pbx" runat="server" Text="PBX" /></th>
                <th><asp:Label ID="lbl_contactlist_path" runat="server" Text="Contact List" /></th>
                <th><asp:Label ID="lbl_contactlist_action" runat="server" Text="Action" /></th>
            </tr>
            <tr>
                <td><asp:Label ID="lbl_contactlist_pbx0" runat="server" /></td>
                <td><asp:Label ID="lbl_contactlist_path0" runat="server" /><asp:FileUpload ID="fld_contactlist0" runat="server" /></td>
                <td>
                    <asp:Button ID="btn_contactlist_ok0" runat="server" Text="Upload" OnClick="btn_contactlist_okClick" />
                    <asp:Button ID="btn_contactlist_delete0" runat="server" Text="Delete" OnClick="btn_contactlist_deleteClick" />
                </td>
            </tr>
            <tr>
                <td><asp:Label ID="lbl_contactlist_pbx1" runat="server" /></td>
                <td><asp:Label ID="lbl_contactlist_path1" runat="server" /><asp:FileUpload ID="fld_contactlist1" runat="server" /></td>
                <td>
                    <asp:Button ID="btn_contactlist_ok1" runat="server" Text="Upload" OnClick="btn_contactlist_okClick" />
                    <asp:Button ID="btn_contactlist_delete1" runat="server" Text="Delete" OnClick="btn_contactlist_deleteClick" />
                </td>
            </tr>
            <tr>
                <td><asp:Label ID="lbl_contactlist_pbx2" runat="server" /></td>
                <td><asp:Label ID="lbl_contactlist_path2" runat="server" /><asp:FileUpload ID="fld_contactlist2" runat="server" /></td>
                <td>
                    <asp:Button ID="btn_contactlist_ok2" runat="server" Text="Upload" OnClick="btn_contactlist_okClick" />
                    <asp:Button ID="btn_contactlist_delete2" runat="server" Text="Delete" OnClick="btn_contactlist_deleteClick" />
                </td>
            </tr>
            <tr>
                <td><asp:Label ID="lbl_contactlist_pbx3" runat="server" /></td>
                <td><asp:Label ID="lbl_contactlist_path3" runat="server" /><asp:FileUpload ID="fld_contactlist3" runat="server" /></td>
                <td>
                    <asp:Button ID="btn_contactlist_ok3" runat="server" Text="Upload" OnClick="btn_contactlist_okClick" />
                    <asp:Button ID="btn_contactlist_delete3" runat="server" Text="Delete" OnClick="btn_contactlist_deleteClick" />
                </td>
            </tr>
            <tr>
                <td><asp:Label ID="lbl_contactlist_pbx4" runat="server" /></td>
                <td><asp:Label ID="lbl_contactlist_path4" runat="server" /><asp:FileUpload ID="fld_contactlist4" runat="server" /></td>
                <td>
                    <asp:Button ID="btn_contactlist_ok4" runat="server" Text="Upload" OnClick="btn_contactlist_okClick" />
                    <asp:Button ID="btn_contactlist_delete4" runat="server" Text="Delete" OnClick="btn_contactlist_deleteClick" />
                </td>
            </tr>
            <tr>
                <td><asp:Label ID="lbl_contactlist_pbx5" runat="server" /></td>
                <td><asp:Label ID="lbl_contactlist_path5" runat="server" /><asp:FileUpload ID="fld_contactlist5" runat="server" /></td>
                <td>
                    <asp:Button ID="btn_contactlist_ok5" runat="server" Text="Upload" OnClick="btn_contactlist_okClick" />
                    <asp:Button ID="btn_contactlist_delete5" runat="server" Text="Delete" OnClick="btn_contactlist_deleteClick" />
                </td>
            </tr>
            <tr>
                <td><asp:Label ID="lbl_contactlist_pbx6" runat="server" /></td>
                <td><asp:Label ID="lbl_contactlist_path6" runat="server" /><asp:FileUpload ID="fld_contactlist6" runat="server" /></td>
                <td>
                    <asp:Button ID="btn_contactlist_ok6" runat="server" Text="Upload" OnClick="btn_contactlist_okClick" />
                    <asp:Button ID="btn_contactlist_delete6" runat="server" Text="Delete" OnClick="btn_contactlist_deleteClick" />
                </td>
            </tr>
            <tr>
                <td><asp:Label ID="lbl_contactlist_pbx7" runat="server" /></td>
                <td><asp:Label ID="lbl_contactlist_path7" runat="server" /><asp:FileUpload ID="fld_contactlist7" runat="server" /></td>
                <td>
                    <asp:Button ID="btn_contactlist_ok7" runat="server" Text="Upload" OnClick="btn_contactlist_okClick" />
                    <asp:Button ID="btn_contactlist_delete7" runat="server" Text="Delete" OnClick="btn_contactlist_deleteClick" />
                </td>
            </tr>
            <tr>
                <td><asp:Label ID="lbl_contactlist_pbx8" runat="server" /></td>
                <td><asp:Label ID="lbl_contactlist_path8" runat="server" /><asp:FileUpload ID="fld_contactlist8" runat="server" /></td>
                <td>
                    <asp:Button ID="btn_contactlist_ok8" runat="server" Text="Upload" OnClick="btn_contactlist_okClick" />
                    <asp:Button ID="btn_contactlist_delete8" runat="server" Text="Delete" OnClick="btn_contactlist_deleteClick" />
                </td>
            </tr>
        </table>
    </asp:Panel>
</asp:Content>
