<%@ Page Language="C#" AutoEventWireup="true" Inherits="IxmeNo.CopyDay" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Week Copy</title>
    <link rel="stylesheet" type="text/css" href="~/css/cas.css" runat="server" />
</head>
<body class="popup">
    <form id="form1" runat="server">
        <asp:Label ID="lbl_from" runat="server" Text="From" />
        <asp:DropDownList ID="ddl_day_from" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddl_day_from_SelectedIndexChanged" />
        <asp:Label ID="lbl_to" runat="server" Text="To" />
        <asp:DropDownList ID="ddl_day_to" runat="server" />
        <div class="buttons">
            <asp:Button ID="btn_ok" runat="server" Text="OK" OnClick="btn_ok_Click" />
            <asp:Button ID="btn_cancel" runat="server" Text="Cancel" />
        </div>
        <asp:Literal ID="Literal1" runat="server" />
    </form>
</body>
</html>
