<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="c_campaign.aspx.cs" Inherits="c_campaign" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Create campaign</title></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager runat="server" />
<h2>Create campaign</h2>
<p>Branch name: <asp:TextBox ID="branch" runat="server" /></p>
<p>Printing: <asp:RadioButtonList ID="Print" runat="server" RepeatDirection="Horizontal">
    <asp:ListItem Text="Yes" Value="1" />
    <asp:ListItem Text="No" Value="0" />
</asp:RadioButtonList></p>
<p>Printer name: <asp:TextBox ID="name" runat="server" /></p>
<p>Printer IP: <asp:TextBox ID="ip" runat="server" /></p>
<p>Shop name: <asp:TextBox ID="company" runat="server" /></p>
<p>Shop number: <asp:TextBox ID="branchno" runat="server" /></p>
<p>Login: <asp:TextBox ID="user" runat="server" /></p>
<p>Password: <asp:TextBox ID="pwd" runat="server" TextMode="Password" /></p>
<asp:HiddenField ID="br_id" runat="server" />
<asp:Button ID="submit" runat="server" Text="Create" OnClick="submit_Click" />
</form>
</body>
</html>
