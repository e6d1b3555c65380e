<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="c_meal.aspx.cs" Inherits="c_meal" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Menu</title></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager runat="server" />
<h2>Menu</h2>
<p>Branch: <asp:DropDownList ID="branch" runat="server" AutoPostBack="true" DataTextField="shopname" DataValueField="branchid" OnSelectedIndexChanged="branch_SelectedIndexChanged" /></p>
<p>Category: <asp:DropDownList ID="cat" runat="server" AutoPostBack="true" AppendDataBoundItems="true" DataTextField="catname" DataValueField="catid" OnSelectedIndexChanged="cat_SelectedIndexChanged1" /></p>
<p>Subcategories: <asp:ListBox ID="subcat" runat="server" OnSelectedIndexChanged="subcat_SelectedIndexChanged" />
New subcategory: <asp:TextBox ID="addc" runat="server" /> <asp:Button ID="btnsubcat" runat="server" Text="Add subcategory" OnClick="btnsubcat_Click" /></p>
<p>Items: <asp:ListBox ID="item" runat="server" OnSelectedIndexChanged="item_SelectedIndexChanged" />
New item: <asp:TextBox ID="adda" runat="server" /> Description: <asp:TextBox ID="desc" runat="server" />
<asp:Button ID="btnitem" runat="server" Text="Add item" OnClick="btnitem_Click" /></p>
<p>Units: <asp:ListBox ID="unit" runat="server" />
New unit size: <asp:TextBox ID="addb" runat="server" /> Price: <asp:TextBox ID="price" runat="server" />
<asp:Button ID="btnunit" runat="server" Text="Add unit" OnClick="btnunit_Click" /></p>
<p>Import sheet (.xlsx): <asp:FileUpload ID="FileUpload1" runat="server" /> <asp:Button ID="Button1" runat="server" Text="Import" OnClick="Button1_Click" /></p>
<asp:TextBox ID="temp1" runat="server" Visible="false" />
<asp:TextBox ID="temp2" runat="server" Visible="false" />
<asp:TextBox ID="temp3" runat="server" Visible="false" />
<asp:TextBox ID="temp4" runat="server" Visible="false" />
<asp:GridView ID="GridView1" runat="server" />
</form>
</body>
</html>
