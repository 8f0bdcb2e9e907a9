<%@ Page Language="C#" AutoEventWireup="true" Inherits="IxmeNo.ColorPicker" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Color Picker</title>
    <link rel="stylesheet" type="text/css" href="~/css/cas.css" runat="server" />
    <script type="text/javascript" src="<%= ResolveUrl("~/scripts/callcharge.js") %>"></script>
</head>
<body class="popup">
    <form id="form1" runat="server">
        <asp:Label ID="lbl_color_title" runat="server" Text="Select a color" />
        <script type="text/javascript">ColorSwatches();</script>
        <asp:TextBox ID="tbx_selected_color" runat="server" Columns="8" />
        <asp:TextBox ID="tbx_selected_color_bck" runat="server" Columns="4" ReadOnly="true" />
        <div class="buttons">
            <asp:Button ID="btn_ok" runat="server" Text="OK" OnClick="btn_ok_Click" />
            <asp:Button ID="btn_cancel" runat="server" Text="Cancel" />
        </div>
        <asp:Literal ID="Literal1" runat="server" />
    </form>
</body>
</html>
