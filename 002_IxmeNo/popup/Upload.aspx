<%@ Page Language="C#" AutoEventWireup="true" Inherits="IxmeNo.Upload" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Select File</title>
    <link rel="stylesheet" type="text/css" href="~/css/cas.css" runat="server" />
    <script type="text/javascript" src="<%= ResolveUrl("~/scripts/cas.js") %>"></script>
</head>
<body class="popup">
    <form id="form1" runat="server" enctype="multipart/form-data">
        <asp:FileUpload ID="fld_upload" runat="server" />
        <div class="buttons">
            <asp:Button ID="btn_upload_ok" runat="server" Text="OK" OnClick="btn_upload_ok_Click" />
            <asp:Button ID="btn_upload_cancel" runat="server" Text="Cancel" OnClick="btn_upload_cancel_Click" />
        </div>
        <asp:Literal ID="Literal1" runat="server" />
    </form>
</body>
</html>
