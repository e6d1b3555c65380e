<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="c_deal.aspx.cs" Inherits="c_deal" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Deals</title></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager runat="server" />
<h2>Deals</h2>
<p>Branch: <asp:DropDownList ID="branch" runat="server" AutoPostBack="true" DataTextField="shopname" DataValueField="branchid" OnSelectedIndexChanged="branch_SelectedIndexChanged" /></p>
<p>Category: <asp:DropDownList ID="cat" runat="server" AutoPostBack="true" AppendDataBoundItems="true" DataTextField="catname" DataValueField="catid" OnSelectedIndexChanged="cat_SelectedIndexChanged1" /></p>
<p>Deals: <asp:ListBox ID="deal" runat="server" AutoPostBack="true" OnSelectedIndexChanged="deal_SelectedIndexChanged" /></p>
<p>Deal name: <asp:TextBox ID="name" runat="server" />
Price: <asp:TextBox ID="price" runat="server" />
Description: <asp:TextBox ID="desc" runat="server" />
<asp:Button ID="submit" runat="server" Text="Add deal" OnClick="submit_Click" /></p>
<asp:Panel ID="opt" runat="server">
<p>Option A: <asp:TextBox ID="opta" runat="server" />
Option B: <asp:TextBox ID="optb" runat="server" />
<asp:Button ID="add" runat="server" Text="Add option" OnClick="add_Click" /></p>
<asp:GridView ID="grid" runat="server" />
</asp:Panel>
<p>Import sheet (.xlsx): <asp:FileUpload ID="FileUpload1" runat="server" /> <asp:Button ID="Button1" runat="server" Text="Import" OnClick="Button1_Click" /></p>
<asp:TextBox ID="temp1" runat="server" Visible="false" />
<asp:TextBox ID="temp2" runat="server" Visible="false" />
<asp:TextBox ID="temp3" runat="server" Visible="false" />
<asp:GridView ID="GridView1" runat="server" />
</form>
</body>
</html>
