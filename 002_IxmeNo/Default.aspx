<%@ Page Language="C#" AutoEventWireup="true" Inherits="IxmeNo.LoginPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Call Accounting Web Client</title>
    <link rel="stylesheet" type="text/css" href="css/cas.css" />
    <script type="text/javascript" src="scripts/cas.js"></script>
</head>
<body class="login">
    <form id="form1" runat="server" defaultbutton="btn_login" defaultfocus="tbx_username">
        <h1 class="login_title">Call Accounting Web Client</h1>
        <table class="login_box">
            <tr><td colspan="2"><asp:Label ID="lbl_login_msg" runat="server" CssClass="error" /></td></tr>
            <tr><td><asp:Label ID="lbl_username" runat="server" Text="User Name:" /></td>
                <td><asp:TextBox ID="tbx_username" runat="server" MaxLength="32" /></td></tr>
            <tr><td><asp:Label ID="lbl_password" runat="server" Text="Password:" /></td>
                <td><asp:TextBox ID="tbx_password" runat="server" TextMode="Password" MaxLength="32" /></td></tr>
            <tr><td></td><td><asp:CheckBox ID="chk_demo" runat="server" Text="Demo Mode" /></td></tr>
            <tr><td></td><td><asp:Button ID="btn_login" runat="server" Text="Login" OnClick="btn_login_Click" /></td></tr>
        </table>
        <asp:Label ID="lbl_footer" runat="server" CssClass="footer" />
    </form>
</body>
</html>
