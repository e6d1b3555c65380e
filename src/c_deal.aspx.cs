/*
 * An ASP.NET page for managing meal deals per branch, either by hand or by importing an .xlsx
 * spreadsheet. For an import, the first worksheet becomes a deal category for the selected branch,
 * and each row becomes a deal with its description, price and option pair, linked to that category
 * through deal_concat. The hidden text boxes temp1, temp2 and temp3 carry the current category,
 * deal and option ids from one step to the next. The manual path builds the same Category, Deals,
 * deal_opt and deal_concat links from the branch, category and deal drop-down lists, which refill
 * one another in cascade.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Web.Configuration;
using System.Data.OleDb;
using System.Collections.Generic;
using System.IO;
using System.Text;

public partial class c_deal : System.Web.UI.Page
{
    /// <summary>
    /// Only the first request fills the lists; on postbacks the controls keep their state, so the
    /// user's selections are not reset.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            get_branch();
            // The handler is called directly so the category list matches the first bound branch.
            // The options panel stays hidden until a deal is picked.
            branch_SelectedIndexChanged(this, EventArgs.Empty);
            opt.Visible = false;
        }
    }

    /// <summary>
    /// Returns the first sheet's rows only when the category it names is new for the branch;
    /// otherwise returns null and writes nothing. As a side effect, a new category's id is left in
    /// temp1, which insertrecords needs.
    /// </summary>
    private DataTable ReadExcelRecords(string path)
    {
        string db = System.Web.Configuration.WebConfigurationManager.ConnectionStrings["myConnectionString"].ConnectionString;
        string connectionString = GetConnectionString(path);

        DataTable dtexcel = new DataTable();
        string table_name;
        using (OleDbConnection con = new OleDbConnection(connectionString))
        {
            con.Open();
            OleDbCommand cmd = new OleDbCommand();

            // The schema table lists the workbook's sheets, and the first row in the order the
            // provider reports is taken as the sheet to read.
            dtexcel = con.GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Tables,null);

             table_name = dtexcel.Rows[0]["TABLE_NAME"].ToString();

            cmd.Connection = con;
            // The sheet name comes from the workbook itself and is bracketed, so names with spaces
            // work in the query.
            cmd.CommandText = "SELECT * FROM ["+table_name+ "]";

            dtexcel = new DataTable();
            dtexcel.TableName = table_name;
            OleDbDataAdapter data_adap = new OleDbDataAdapter(cmd);
            
            data_adap.Fill(dtexcel);
            // The grid shows the sheet's contents as a preview, whether or not the category turns
            // out to be new.
            GridView1.DataSource = dtexcel;
            GridView1.DataBind();

            cmd = null;
            con.Close();
        }

        // Drops the quotes that the ACE provider puts around a sheet name with a space, then the
        // trailing '$' that it adds to worksheet names. For example, "'Lunch Box$'" gives
        // "Lunch Box".
        table_name = table_name.Trim('\'');
        table_name = table_name.Remove(table_name.Trim().Length - 1);

        // A category counts as a duplicate only for the same branch and only among deal
        // categories, where Isdeal is '1'.
        String select = "select count(*) from Category where catname = @catname and branchid = @branchid and Isdeal = '1'";

        
        using (SqlConnection cons = new SqlConnection(db))
               {
       
                    cons.Open();
                    SqlCommand command = new SqlCommand(select, cons);
                    command.Parameters.AddWithValue("@catname", table_name);
                    command.Parameters.AddWithValue("@branchid", branch.SelectedItem.Value);

                    String count = command.ExecuteScalar().ToString();
                    // ExecuteScalar returns the count as an integer, so its string form is "0"
                    // when no matching category exists.
                    if (count == "0")
                    {
                        String qry;


                        // The insert reads back the new category id, which is stored in temp1
                        // for insertrecords to use.
                        qry = "insert into Category(catname,branchid,Isdeal) values(@catname,@branchid,'1'); select scope_identity()";


                        using (SqlCommand myCommands = new SqlCommand(qry, cons))
                        {
                            myCommands.Parameters.AddWithValue("@catname", table_name);
                            myCommands.Parameters.AddWithValue("@branchid", branch.SelectedItem.Value);
                            temp1.Text = myCommands.ExecuteScalar().ToString();

                        }
                        return dtexcel;
                    }


                    else
                    {
                        // Returning null makes fileUpload report that the menu already exists, and
                        // no rows are imported.
                        return null;
                    }
               }


    }

    /// <summary>
    /// Builds an ACE OLE DB connection string for an Excel 2007+ workbook at the given path,
    /// writing each setting as key=value followed by a semicolon.
    /// </summary>
    private string GetConnectionString(string path)
    {
        var prop = new Dictionary<string, string>();
        prop["Provider"] = "Microsoft.ACE.OLEDB.12.0;";
        prop["Extended Properties"] = "Excel 12.0 XML";
        prop["Data Source"] = path;

        StringBuilder builder = new StringBuilder();
        foreach (KeyValuePair<string, string> prop2 in prop)
        {
            builder.Append(prop2.Key);
            builder.Append('=');
            builder.Append(prop2.Value);
            builder.Append(';');
        }
        return builder.ToString();
    }

    protected void Button1_Click(object sender, EventArgs e)
    {
        // The upload runs only when the selected branch's text is not a single space.
        if (branch.SelectedItem.Text != " ")
        {
            fileUpload();
        }
        else
        {
            ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('No branch selected !!')", true);
        }
    }

    protected void fileUpload()
    {
        string filename = Path.GetFileName(FileUpload1.FileName);
        // Anything not ending in .xlsx, in any letter case, is refused before it is saved, because
        // the connection string targets the Excel 12.0 XML format.
        if (!string.Equals(Path.GetExtension(filename), ".xlsx", StringComparison.OrdinalIgnoreCase))
        {
            ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('Only .xlsx files can be imported !')", true);
            return;
        }
        // The file is saved in ~/imports under a new name of its own until it has been read.
        string path = Path.Combine(Server.MapPath("~/imports/"), Guid.NewGuid() + ".xlsx");
        FileUpload1.SaveAs(path);

        // The workbook is read fully into the DataTable before the file is deleted, so the import
        // below works from memory.
        DataTable dt = ReadExcelRecords(path);
        File.Delete(path);
        if (dt != null)
        {
            insertrecords(dt);

        }

        else
        {
            ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('Menu already exists !')", true);

        }

    }

    /// <summary>
    /// Walks each row and, within it, each column in sheet order. The work a column triggers
    /// depends on ids stored by earlier columns, so the sheet needs its columns in the order Deal,
    /// Item, Price, OptionA, OptionB. For example, a row "Combo, Burger, 500, Cola, Fries" finds or
    /// creates deal Combo (say did 7 in temp2), appends "Burger" to its description, sets price
    /// 500, creates option 12 in temp3 with optionA Cola, sets optionB Fries and links category
    /// temp1, deal 7 and option 12.
    /// </summary>
    protected void insertrecords(DataTable dt)
    {
        String db = System.Web.Configuration.WebConfigurationManager.ConnectionStrings["myConnectionString"].ConnectionString;
        using (SqlConnection myCon = new SqlConnection(db))
        {



        myCon.Open();

        foreach(DataRow dr in dt.Rows)
        {
        foreach (DataColumn dattable in dt.Columns)
            {
                // Column names are compared exactly, so columns with other names or other letter
                // case are ignored.
                if(dattable.ToString()=="Deal")
                {
                    String excelvalue =  dr[dattable].ToString();

                    String select = "select did from Deals where dealname = @dealname and branch_id = @branchid";
                    // The new deal's id is read back by the insert itself.
                    String insert = "insert into Deals(dealname,branch_id,Isavailable) values(@dealname,@branchid,'1'); select scope_identity()";


                    // When no deal of that name exists for the branch, ExecuteScalar returns null
                    // and ToString throws NullReferenceException, which sends control to the
                    // insert in the catch block. An existing deal is reused, so later rows with
                    // the same name add to it.
                    try {
                      using (SqlCommand command = new SqlCommand(select, myCon))
                     {
                        command.Parameters.AddWithValue("@dealname", excelvalue);
                        command.Parameters.AddWithValue("@branchid", branch.SelectedItem.Value);
                        temp2.Text = command.ExecuteScalar().ToString();


                    }
                    }
                   catch (NullReferenceException)
                   {

                   

                    using (SqlCommand myCommands = new SqlCommand(insert, myCon))
                     {
                        myCommands.Parameters.AddWithValue("@dealname", excelvalue);
                        myCommands.Parameters.AddWithValue("@branchid", branch.SelectedItem.Value);
                        temp2.Text = myCommands.ExecuteScalar().ToString();

                    }
}

                }

                // The two spaces separate each appended item from the text already in the
                // description.
                if(dattable.ToString()=="Item")
                {
                    String excelvalue =  dr[dattable].ToString();

                    String qry = "update Deals set description = description +'  '+ @description where did = @did";


                    using (SqlCommand myCommands = new SqlCommand(qry, myCon))

                    {
                        myCommands.Parameters.AddWithValue("@description", excelvalue);
                        myCommands.Parameters.AddWithValue("@did", temp2.Text);
                        myCommands.ExecuteNonQuery();

                    }

                }

                // The cell's text is passed as the parameter value, so SQL Server converts it to
                // the price column's type.
                if (dattable.ToString() == "Price")
                {
                    String excelvalue =  dr[dattable].ToString();

                    String qry = "update Deals set price = @price where did = @did";

                    using (SqlCommand myCommands = new SqlCommand(qry, myCon))

                    {
                        myCommands.Parameters.AddWithValue("@price", excelvalue);
                        myCommands.Parameters.AddWithValue("@did", temp2.Text);
                        myCommands.ExecuteNonQuery();

                    }

                }


                // Each OptionA value starts a new deal_opt row tagged with the branch, and its id
                // is kept in temp3 for the OptionB column.
                if (dattable.ToString() == "OptionA")
                {
                    String excelvalue =  dr[dattable].ToString();


                    String insert = "insert into deal_opt(optionA,branch_id) values(@optionA,@branchid); select scope_identity()";

                    using (SqlCommand myCommands = new SqlCommand(insert, myCon))
                    {
                        myCommands.Parameters.AddWithValue("@optionA", excelvalue);
                        myCommands.Parameters.AddWithValue("@branchid", branch.SelectedItem.Value);
                        temp3.Text = myCommands.ExecuteScalar().ToString();

                    }

                }

                // OptionB finishes the row: it fills in the second option and writes the category,
                // deal and option link.
                if (dattable.ToString() == "OptionB")
                {
                    String excelvalue =  dr[dattable].ToString();


                    String qry = "update deal_opt set optionB = @optionB where optid = @optid";

                    String link = "insert into deal_concat(catid,did,optid) values(@catid,@did,@optid)";

                    using (SqlCommand myCommands = new SqlCommand(qry, myCon))

                    {
                        myCommands.Parameters.AddWithValue("@optionB", excelvalue);
                        myCommands.Parameters.AddWithValue("@optid", temp3.Text);
                        myCommands.ExecuteNonQuery();

                    }

                    using (SqlCommand myCommands1 = new SqlCommand(link, myCon))
                    {
                        myCommands1.Parameters.AddWithValue("@catid", temp1.Text);
                        myCommands1.Parameters.AddWithValue("@did", temp2.Text);
                        myCommands1.Parameters.AddWithValue("@optid", temp3.Text);
                        myCommands1.ExecuteNonQuery();

                    }

                    // Clearing the deal and option ids stops the next row from reusing them. The
                    // category id in temp1 stays for the whole sheet.
                    temp2.Text = "";
                    temp3.Text = "";

                }


            }
        }
        // The category id is cleared only after every row is done, so a later import cannot pick
        // it up.
        temp1.Text = "";

        myCon.Close();

        }



    }

    /// <summary>
    /// Clearing the category and deal lists first keeps them from showing entries for a previous
    /// branch; get_cat refills the category list afterwards.
    /// </summary>
    protected void get_branch()  
   {

       cat.Items.Clear();
       deal.Items.Clear();
   
        String db = System.Web.Configuration.WebConfigurationManager.ConnectionStrings["myConnectionString"].ConnectionString;
        String select = "select branchid, shopname from Shop" ;

        SqlDataAdapter data_adap = new SqlDataAdapter(select, db);
        DataSet da = new DataSet();
        data_adap.Fill(da, "Shop");

        branch.DataSource = da;
        branch.DataBind();
   }

    protected void get_cat()
    {
        cat.Items.Clear();
        // The blank first entry is kept apart from the bound categories, and DataBind appends the
        // bound rows after it.
        cat.Items.Add(" ");
        String db = System.Web.Configuration.WebConfigurationManager.ConnectionStrings["myConnectionString"].ConnectionString;
        // Only deal categories of the selected branch are listed, matching the ones the import
        // creates.
        String select = "select catid, catname from Category where branchid =@branchid and Isdeal='1'";

        SqlDataAdapter data_adap = new SqlDataAdapter(select, db);
        data_adap.SelectCommand.Parameters.AddWithValue("@branchid", branch.SelectedItem.Value);
        DataSet da = new DataSet();
        data_adap.Fill(da, "Category");

        cat.DataSource = da;
        cat.DataBind();
    }

    protected void submit_Click(object sender, EventArgs e)
    {
        // Name and price are both needed. The description may be empty.
        if (name.Text != "" && price.Text != "")
        {
            insert();
            get_deal();
            name.Text = "";
            price.Text = "";
            desc.Text = "";
            opt.Visible = false;
        }


    }

    /// <summary>
    /// Creates a deal from the form, gives it a placeholder option row and links both to the
    /// selected category. All three statements share one open connection.
    /// </summary>
    protected void insert()
    {
        String cont, link;
        // Unlike the spreadsheet import, this insert sets no branch_id on the deal or on the
        // option. Each insert reads back the id of its own row.
        String qry = "insert into Deals(dealname,price,description,Isavailable) values(@dealname,@price,@description,'1'); select scope_identity()";


        String db = System.Web.Configuration.WebConfigurationManager.ConnectionStrings["myConnectionString"].ConnectionString;
        using (SqlConnection myCon = new SqlConnection(db))
        {



        myCon.Open();
        using (SqlCommand myCommands = new SqlCommand(qry, myCon))
        {
            myCommands.Parameters.AddWithValue("@dealname", name.Text);
            myCommands.Parameters.AddWithValue("@price", price.Text);
            myCommands.Parameters.AddWithValue("@description", desc.Text);
            cont = myCommands.ExecuteScalar().ToString();

        }



        // The placeholder option gives the deal a deal_concat row, and only deals with such a row
        // appear in get_deal's list.
        String optA = "insert into deal_opt(optionA,optionB) values('- -','- -'); select scope_identity()";

        using (SqlCommand addoptA = new SqlCommand(optA, myCon))

        {
            link = addoptA.ExecuteScalar().ToString();

        }

        String myqry2 = "insert into deal_concat(catid,did,optid) values(@catid,@did,@optid)";


        // Writing the link ties the new deal to the selected category.
        using (SqlCommand myCommand2 = new SqlCommand(myqry2, myCon))
        {
            myCommand2.Parameters.AddWithValue("@catid", cat.SelectedItem.Value);
            myCommand2.Parameters.AddWithValue("@did", cont);
            myCommand2.Parameters.AddWithValue("@optid", link);
            myCommand2.ExecuteNonQuery();
        }



        myCon.Close();

        }


    }




    /// <summary>
    /// Lists the available deals reachable from the selected category through deal_concat, showing
    /// each deal's name with its id as the value.
    /// </summary>
    protected void get_deal()
    {
        String db = System.Web.Configuration.WebConfigurationManager.ConnectionStrings["myConnectionString"].ConnectionString;
        String select = "select did,dealname from Deals where Isavailable = '1' and did in ( select did from deal_concat where catid=@catid ) ";

        SqlDataAdapter data_adap = new SqlDataAdapter(select, db);
        data_adap.SelectCommand.Parameters.AddWithValue("@catid", cat.SelectedItem.Value);
        DataSet da = new DataSet();
        data_adap.Fill(da, "Deals");

        deal.DataSource = da;
        deal.DataTextField = "dealname";
        deal.DataValueField = "did";
        deal.DataBind();
    }
    protected void cat_SelectedIndexChanged1(object sender, EventArgs e)
    {
        get_deal();

    }
    /// <summary>
    /// Choosing a branch reloads only the category list; the deal list refreshes when a category is
    /// chosen.
    /// </summary>
    protected void branch_SelectedIndexChanged(object sender, EventArgs e)
    {
        get_cat();
    }
    /// <summary>
    /// Option A is required and option B may be empty. After the add, the grid is reloaded so the
    /// new option shows at once.
    /// </summary>
    protected void add_Click(object sender, EventArgs e)
    {
        if (opta.Text != "")
        {
        addbtn();
        opta.Text = "";
        optb.Text = "";
        option_grid();
        }

    }

    /// <summary>
    /// Adds an option row and links it to the selected category and deal. The insert reads back
    /// the new optid.
    /// </summary>
    protected void addbtn()
    {
        String cont;


        String db = System.Web.Configuration.WebConfigurationManager.ConnectionStrings["myConnectionString"].ConnectionString;
        using (SqlConnection myCon = new SqlConnection(db))
        {
        String qry = "insert into deal_opt(optionA,optionB) values(@optionA,@optionB); select scope_identity()";

        myCon.Open();




        using (SqlCommand addopt = new SqlCommand(qry, myCon))

        {
            addopt.Parameters.AddWithValue("@optionA", opta.Text);
            addopt.Parameters.AddWithValue("@optionB", optb.Text);
            cont = addopt.ExecuteScalar().ToString();

        }


        String myqry2 = "insert into deal_concat(catid,did,optid) values(@catid,@did,@optid)";


        using (SqlCommand myCommand2 = new SqlCommand(myqry2, myCon))
        {
            myCommand2.Parameters.AddWithValue("@catid", cat.SelectedItem.Value);
            myCommand2.Parameters.AddWithValue("@did", deal.SelectedItem.Value);
            myCommand2.Parameters.AddWithValue("@optid", cont);
            myCommand2.ExecuteNonQuery();
        }





        myCon.Close();

        }




    }

    /// <summary>
    /// The options panel appears only once a deal is chosen, since addbtn links new options to the
    /// selected deal.
    /// </summary>
    protected void deal_SelectedIndexChanged(object sender, EventArgs e)
    {
        option_grid();
        opt.Visible = true;
        

     
    }

    /// <summary>
    /// Shows every option linked to the selected deal through deal_concat, whatever the category of
    /// the link.
    /// </summary>
    protected void option_grid()
    {
        String db = System.Web.Configuration.WebConfigurationManager.ConnectionStrings["myConnectionString"].ConnectionString;
        using (SqlConnection scon = new SqlConnection(db))
        {
        SqlCommand cmd = new SqlCommand("SELECT optionA,optionB from deal_opt where optid in (select optid from deal_concat where did=@did)");
        cmd.Parameters.AddWithValue("@did", deal.SelectedItem.Value);

        cmd.Connection = scon;
        scon.Open();

        using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
        {
            cmd.ExecuteNonQuery();
            DataSet ds = new DataSet();
            sda.Fill(ds);
            grid.DataSource = ds;
            grid.DataBind();
        }

        }
    }


}
