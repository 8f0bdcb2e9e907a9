<%@ Page Language="C#" AutoEventWireup="true" Inherits="IxmeNo.CopyTable" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Copy Table</title>
    <link rel="stylesheet" type="text/css" href="~/css/cas.css" runat="server" />
</head>
<body class="popup">
    <form id="form1" runat="server">
        <asp:Label ID="lbl_description" runat="server" Text="Copy to" />
        <asp:DropDownList ID="ddl_table" runat="server" />
        <div class="buttons">
            <asp:Button ID="btn_ok" runat="server" Text="OK" OnClick="btn_ok_Click" />
            <asp:Button ID="btn_cancel" runat="server" Text="Cancel" />
        </div>
        <asp:Literal ID="Literal1" runat="server" />
    </form>
</body>
</html>
