<%@ Page Language="C#" AutoEventWireup="true" Inherits="IxmeNo.Calendar" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Select Date</title>
    <link rel="stylesheet" type="text/css" href="~/css/cas.css" runat="server" />
    <script type="text/javascript" src="<%= ResolveUrl("~/scripts/cas.js") %>"></script>
</head>
<body class="popup">
    <form id="form1" runat="server">
        <asp:HiddenField ID="day_hidden" runat="server" />
        <asp:HiddenField ID="month_hidden" runat="server" />
        <asp:HiddenField ID="year_hidden" runat="server" />
        <asp:Calendar ID="cal_select" runat="server" CssClass="calendar" OnSelectionChanged="cal_select_SelectionChanged" OnDayRender="Render" />
        <asp:Literal ID="Literal1" runat="server" />
    </form>
</body>
</html>
