<%@ Page Language="C#" AutoEventWireup="true" CodeFile="setReportMaterialGrouping.aspx.cs" Inherits="Preferences_setReportMaterialGrouping" %>

<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Report Material Grouping</title>
</head>
<body>
    <form id="form1" runat="server">
        <p><asp:Label ID="Label2" runat="server" /></p>
        <h3><asp:Label ID="Label3" runat="server" /></h3>
        <table class="text">
            <tr><td><asp:Label ID="Label4" runat="server" /></td><td><asp:DropDownList ID="ddListGroup" runat="server" /></td></tr>
            <tr><td><asp:Label ID="Label5" runat="server" /></td><td><asp:TextBox ID="txtMaterialGroupName" runat="server" /></td></tr>
            <tr><td><asp:Label ID="Label6" runat="server" /></td><td><asp:DropDownList ID="ddListMaterialDept" runat="server" /></td></tr>
            <tr><td><asp:Label ID="Label7" runat="server" /></td><td><asp:TextBox ID="txtOrdering" runat="server" /></td></tr>
            <tr><td></td><td><asp:Button ID="bntOK" runat="server" Text="OK" OnClick="bntOK_Click" /></td></tr>
        </table>
        <asp:Label ID="lbError" runat="server" ForeColor="Red" />
        <asp:Label ID="lbTable" runat="server" />
    </form>
</body>
</html>
