<%@ Application Inherits="IxmeNo.Global" Language="C#" %>
