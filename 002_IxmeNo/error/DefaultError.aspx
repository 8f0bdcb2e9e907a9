<%@ Page Language="C#" AutoEventWireup="true" Inherits="IxmeNo.error.DefaultError" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Error</title>
    <link rel="stylesheet" type="text/css" href="~/css/cas.css" runat="server" />
</head>
<body>
    <form id="form1" runat="server">
        <div class="error_page">
            <p><asp:Label ID="lbl_errormessage1" runat="server" Text="An unexpected error has occurred." /></p>
            <p><asp:Label ID="lbl_errormessage2" runat="server" Text="Please return to the login page and try again." /></p>
        </div>
    </form>
</body>
</html>
