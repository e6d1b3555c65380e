<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="c_area.aspx.cs" Inherits="c_area" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Areas</title></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager runat="server" />
<h2>Cities, areas and delivery zones</h2>
<p>Branch: <asp:DropDownList ID="branch" runat="server" AutoPostBack="true" DataTextField="shopname" DataValueField="branchid" OnSelectedIndexChanged="branch_SelectedIndexChanged" /></p>
<p>City: <asp:DropDownList ID="city" runat="server" AutoPostBack="true" OnSelectedIndexChanged="city_SelectedIndexChanged" /></p>
<p>New city: <asp:TextBox ID="addc" runat="server" /> <asp:Button ID="btncity" runat="server" Text="Add city" OnClick="btncity_Click" /></p>
<p>New area in the city: <asp:TextBox ID="adda" runat="server" /> <asp:Button ID="btnarea" runat="server" Text="Add area" OnClick="btnarea_Click" /></p>
<p>Areas: <asp:ListBox ID="areas" runat="server" /> Delivery zones: <asp:ListBox ID="brarea" runat="server" /></p>
<p>Minimum order: <asp:TextBox ID="dmin" runat="server" />
Delivery charge: <asp:TextBox ID="dcharge" runat="server" />
Delivery time: <asp:TextBox ID="dtime" runat="server" />
<asp:Button ID="submit" runat="server" Text="Link area to zone" OnClick="submit_Click" /></p>
<p>Import sheet (.xlsx): <asp:FileUpload ID="FileUpload1" runat="server" /> <asp:Button ID="Button1" runat="server" Text="Import" OnClick="Button1_Click" /></p>
<asp:TextBox ID="temp1" runat="server" Visible="false" />
<asp:TextBox ID="temp2" runat="server" Visible="false" />
<asp:TextBox ID="temp3" runat="server" Visible="false" />
<asp:TextBox ID="temp4" runat="server" Visible="false" />
<asp:GridView ID="GridView1" runat="server" />
</form>
</body>
</html>
