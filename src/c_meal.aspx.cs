/*
 * Imports a menu from an uploaded .xlsx workbook into the SQL tables of one branch, and lets
 * single subcategories, items and units be added by hand. An upload goes from Button1_Click to
 * fileUpload, which saves the file and has ReadExcelRecords read one sheet and create a Category
 * named after it; fileUpload then hands the rows to insertrecords. The page's temp1 to temp4 text
 * controls are shared scratch state: temp1 holds the new category id, and temp2 to temp4 hold the
 * subcategory, item and unit ids of the current row until its Price cell writes them to Concat.
 * Every query filters on the selected branch value, so the branch list must be bound first, as
 * Page_Load does on first load.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;

using System.Data.OleDb;
using System.Collections.Generic;
using System.Text;
using System.Data.Common;


public partial class c_meal : System.Web.UI.Page
{
    /// <summary>
    /// The lists are filled only on the first request, so postbacks keep the user's current
    /// selections instead of rebinding them.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            get_branch();
            // Calling the handler directly fills the category list for the branch that is selected
            // right after binding.
            branch_SelectedIndexChanged(this, EventArgs.Empty);
        }
    }
    /// <summary>
    /// Binds the sheet's rows to GridView1 and then makes the sheet name a new non-deal Category of
    /// the selected branch. Returns the rows when the category is created, with its id left in
    /// temp1.Text. Returns null when the branch already has a non-deal category of that name. The
    /// grid is bound in both cases.
    /// </summary>
    private DataTable ReadExcelRecords(string path)
    {
            string constr = System.Web.Configuration.WebConfigurationManager.ConnectionStrings["myConnectionString"].ConnectionString;
        string conStr = GetConnectionString(path);
        
        DataTable dt = new DataTable();
        string sheetname;

        using (OleDbConnection oleConn = new OleDbConnection(conStr))
        {
            oleConn.Open();

            OleDbCommand cmd = new OleDbCommand();
            // ACE lists worksheets and named ranges as tables, and Rows[0] is whichever comes
            // first in that list. A workbook that lists none makes this index throw.
            DataTable dtExcelSchema = oleConn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
            sheetname = dtExcelSchema.Rows[0]["TABLE_NAME"].ToString();

            cmd.Connection = oleConn;
            // The name comes from the workbook schema with its trailing $ and any quotes, so it is
            // bracketed exactly as given.
            cmd.CommandText = "SELECT * FROM [" + sheetname + "]";
            dt.TableName = sheetname;

            OleDbDataAdapter da = new OleDbDataAdapter(cmd);
            // With the default header setting, the first sheet row supplies the column names that
            // insertrecords matches on.
            da.Fill(dt);
            GridView1.DataSource = dt;
            GridView1.DataBind();

            cmd = null;
            oleConn.Close();
        }

        //Tables with Category comes to here
  
        // ACE puts a sheet name with a space in quotes, as in 'Fast Food$'; they are dropped first.
        sheetname=sheetname.Trim('\'');
        // Drops the last character, the $ of the sheet name. For example, 'Fast Food$' becomes
        // Fast Food$ after the quote trim and then Fast Food, which is the name checked and stored
        // below.
        sheetname=sheetname.Remove(sheetname.Trim().Length -1);

        // Only rows with Isdeal '0' count, so a deal category with the same name does not block
        // the import.
        string sql = "select count(*) from Category where catname = @catname and branchid = @branchid and Isdeal = '0'";
        SqlConnection conn = new SqlConnection(constr);

        using (conn)
        {
        conn.Open();
        SqlCommand cmnd = new SqlCommand(sql, conn);
        cmnd.Parameters.AddWithValue("@catname", sheetname);
        cmnd.Parameters.AddWithValue("@branchid", branch.SelectedItem.Value);
        // count(*) always returns one row, so ExecuteScalar is not null here and its text can be
        // compared with "0".
        string count = cmnd.ExecuteScalar().ToString();
        if (count == "0")
        {
        // The insert reads back the new category id.
        string sql2 = "insert into Category(catname,branchid,Isdeal) values(@catname,@branchid,'0'); select scope_identity()";

        // Runs on the same open connection. scope_identity returns the id made by this insert, and
        // temp1 keeps it for the Concat rows that insertrecords writes.
        using (SqlCommand cmnd2 = new SqlCommand(sql2, conn))
        {
        cmnd2.Parameters.AddWithValue("@catname", sheetname);
        cmnd2.Parameters.AddWithValue("@branchid", branch.SelectedItem.Value);
        temp1.Text = cmnd2.ExecuteScalar().ToString();
        }

        conn.Close(); 
        return dt;
        }
        else
        {
        conn.Close(); // cat already exists
        // Null tells fileUpload to skip insertrecords and show the already-exists alert.
        return null;
        }
    }
        
               
    }
   

    #region Excel Helper Methods

    /// <summary>
    /// Builds a connection string that is used to connect to an Excel workbook.
    /// </summary>
    /// <param name="path">The file name of the Excel workbook.</param>
    /// <returns>Connection string used to connect to an Excel workbook.</returns>
    private string GetConnectionString(string path)
    {
       
            Dictionary<string, string> props = new Dictionary<string, string>();

            // XLSX - Excel 2007, 2010, 2012, 2013
            props["Provider"] = "Microsoft.ACE.OLEDB.12.0;";
            props["Extended Properties"] = "Excel 12.0 XML";
            props["Data Source"] = path;

            StringBuilder sb = new StringBuilder();

            // Each pair is appended as key=value followed by a semicolon. No HDR option is set, so
            // ACE treats the first sheet row as column headers by default.
            foreach (KeyValuePair<string, string> prop in props)
            {
                sb.Append(prop.Key);
                sb.Append('=');
                sb.Append(prop.Value);
                sb.Append(';');
            }
            return sb.ToString();
    }
    #endregion
    protected void Button1_Click(object sender, EventArgs e)
    {
        // Only an item whose text is a single space is refused, since that text marks the blank
        // choice; any other branch goes on to the upload.
        if (branch.SelectedItem.Text != " ")
        {
            fileUpload();
        }
        else
            ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('No branch selected !!')", true);
    }
    protected void fileUpload()
    {
        string fName = Path.GetFileName(FileUpload1.FileName);
        // Only the extension of the file name is checked, ignoring case, because the reader's
        // connection string is set for the Excel 12.0 XML format.
        if (!string.Equals(Path.GetExtension(fName), ".xlsx", StringComparison.OrdinalIgnoreCase))
        {
            ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('Only .xlsx workbooks can be imported !')", true);
            return;
        }
        // Each upload is saved in the imports folder under a new name of its own until it has
        // been read.
        string filePath = Path.Combine(Server.MapPath("~/imports/"), Guid.NewGuid() + ".xlsx");
        FileUpload1.SaveAs(filePath);
        DataTable dt = ReadExcelRecords(filePath);
        // The saved copy is removed once ReadExcelRecords returns, whether or not a category was
        // created.
        File.Delete(filePath);
        // Null means the sheet's category already exists for this branch, so no rows are inserted.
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
    /// Writes each sheet row as one menu line by walking its columns left to right and acting on
    /// five exact, case-sensitive header names; columns with other names are ignored. Ids found or
    /// made for earlier columns are kept in temp2, temp3 and temp4 and used by later ones, so the
    /// sheet must put Subcategory, Item, Description and Unit before Price. For the row Burgers |
    /// Zinger | spicy | Large | 450, the subcategory and item are found or inserted, Zinger gets
    /// the description, a new Large unit is priced 450, and Concat links them all to temp1's
    /// category.
    /// </summary>
    protected void insertrecords(DataTable dt)
    {
        string constr = System.Web.Configuration.WebConfigurationManager.ConnectionStrings["myConnectionString"].ConnectionString;
        SqlConnection conn = new SqlConnection(constr);

        using (conn)
        {
            // One connection stays open for all rows.
            conn.Open();
            foreach (DataRow r in dt.Rows)
            {
                foreach (DataColumn c in dt.Columns)
                {
                    if(c.ToString()=="Subcategory")
                    {
                        string p = r[c].ToString();
                        
                        string dsql = "select subcatid from Subcategory where subcatname = @name and branch_id = @branch";
                        string isql = "insert into Subcategory(subcatname,branch_id) values(@name,@branch); select scope_identity()";
                        try
                        {
                            SqlCommand dcmnd = new SqlCommand(dsql, conn);
                            dcmnd.Parameters.AddWithValue("@name", p);
                            dcmnd.Parameters.AddWithValue("@branch", branch.SelectedItem.Value);
                            // ExecuteScalar returns null when the branch has no subcategory of
                            // that name. Calling ToString on null then throws the
                            // NullReferenceException that sends control to the insert below.
                            temp2.Text = dcmnd.ExecuteScalar().ToString();
                        }
                        catch (NullReferenceException)
                        {
                             // scope_identity gives the new subcatid, so temp2 holds an id whether
                             // the name was found or created.
                             SqlCommand cmnd1 = new SqlCommand(isql, conn);
                             cmnd1.Parameters.AddWithValue("@name", p);
                             cmnd1.Parameters.AddWithValue("@branch", branch.SelectedItem.Value);
                             temp2.Text = cmnd1.ExecuteScalar().ToString();
                        }
                    }

                    if(c.ToString()=="Item")
                    {
                        string p = r[c].ToString();
                        
                        string dsql = "select itemid from Item where itemname = @name and branch_id = @branch";
                        string isql = "insert into Item(itemname,branch_id) values(@name,@branch); select scope_identity()";
                        try
                        {
                            SqlCommand dcmnd = new SqlCommand(dsql, conn);
                            dcmnd.Parameters.AddWithValue("@name", p);
                            dcmnd.Parameters.AddWithValue("@branch", branch.SelectedItem.Value);
                            // Works as the Subcategory case does: a found itemid goes to temp3,
                            // and a missing one throws so the catch inserts the item and keeps its
                            // new id.
                            temp3.Text = dcmnd.ExecuteScalar().ToString();
                        }
                        catch (NullReferenceException)
                        {
                             SqlCommand cmnd1 = new SqlCommand(isql, conn);
                             cmnd1.Parameters.AddWithValue("@name", p);
                             cmnd1.Parameters.AddWithValue("@branch", branch.SelectedItem.Value);
                             temp3.Text = cmnd1.ExecuteScalar().ToString();
                        }
                    }

                    if(c.ToString()=="Description")
                    {
                        string p = r[c].ToString();
                        
                        string usql = "update Item set description = @description where itemid = @itemid";
                            SqlCommand cmnd = new SqlCommand(usql, conn);
                            cmnd.Parameters.AddWithValue("@description", p);
                            // temp3 must already hold this row's item id, so the Description
                            // column has to come after Item.
                            cmnd.Parameters.AddWithValue("@itemid", temp3.Text);
                            cmnd.ExecuteNonQuery();
                    }


                    if(c.ToString()=="Unit")
                    {
                        string p = r[c].ToString();
                 
                        // Units are not looked up: every row inserts a fresh Unit marked available
                        // '1', and its price is set when the Price column is reached.
                        string isql = "insert into Unit(unitsize,available,branch_id) values(@unitsize,'1',@branch); select scope_identity()";
                            SqlCommand cmnd = new SqlCommand(isql, conn);
                            cmnd.Parameters.AddWithValue("@unitsize", p);
                            cmnd.Parameters.AddWithValue("@branch", branch.SelectedItem.Value);
                            temp4.Text = cmnd.ExecuteScalar().ToString();

                    }


                    // Price completes the row by pricing the unit in temp4 and writing the Concat
                    // link, so it must be the last of the five columns.
                    if(c.ToString()=="Price")
                    {
                        string p = r[c].ToString();
                        
                        string usql = "update Unit set price = @price where unitid = @unitid";
                        
                        string csql = "insert into Concat(catid,subcatid,itemid,unitid) values(@catid,@subcatid,@itemid,@unitid)";
                            SqlCommand cmnd = new SqlCommand(usql, conn);
                            cmnd.Parameters.AddWithValue("@price", p);
                            cmnd.Parameters.AddWithValue("@unitid", temp4.Text);
                            cmnd.ExecuteNonQuery();

                            SqlCommand dmnd = new SqlCommand(csql, conn);
                            // temp1 is not cleared between rows, so every row of the sheet is
                            // linked to the one category made from the sheet name.
                            dmnd.Parameters.AddWithValue("@catid", temp1.Text);
                            dmnd.Parameters.AddWithValue("@subcatid", temp2.Text);
                            dmnd.Parameters.AddWithValue("@itemid", temp3.Text);
                            dmnd.Parameters.AddWithValue("@unitid", temp4.Text);
                            dmnd.ExecuteNonQuery();
                        // clear temp2,temp3 and temp4
                            temp2.Text = "";
                            temp3.Text = "";
                            temp4.Text = "";
                               

                    }
                }
            }
            // temp1 is cleared only here, after every row has been linked to its category.
            temp1.Text = "";
            conn.Close();
        }
    }

    // addition additional to the menu(subcat,item,unit)

    protected void get_subcat()
    {
        // Lists every subcategory of the selected branch, not only those used by the chosen
        // category. The adapter is built from the connection string, so Fill opens and closes a
        // connection of its own.
        string sql = "select subcatid,subcatname from Subcategory where branch_id=@branch";
        string CS = System.Web.Configuration.WebConfigurationManager.ConnectionStrings["myConnectionString"].ConnectionString;
        using (SqlConnection con = new SqlConnection(CS))
        {
            SqlDataAdapter da = new SqlDataAdapter(sql, CS);
            da.SelectCommand.Parameters.AddWithValue("@branch", branch.SelectedItem.Value);
            DataSet ds = new DataSet();
            da.Fill(ds, "Subcategory");
            subcat.DataSource = ds;
            subcat.DataTextField = "subcatname";
            subcat.DataValueField = "subcatid";
            subcat.DataBind();
        }
    }

    protected void get_item()
    {
        // Works like get_subcat, for the item list of the branch.
        string sql = "select itemid,itemname from Item where branch_id=@branch";
        string CS = System.Web.Configuration.WebConfigurationManager.ConnectionStrings["myConnectionString"].ConnectionString;
        using (SqlConnection con = new SqlConnection(CS))
        {
            SqlDataAdapter da = new SqlDataAdapter(sql, CS);
            da.SelectCommand.Parameters.AddWithValue("@branch", branch.SelectedItem.Value);
            DataSet ds = new DataSet();
            da.Fill(ds, "Item");
            item.DataSource = ds;
            item.DataTextField = "itemname";
            item.DataValueField = "itemid";
            item.DataBind();
        }
    }

    protected void get_unit()
    {
        // Lists every unit of the branch. Because an import inserts a new unit for each row, the
        // same size can appear more than once.
        string sql = "select unitid,unitsize from Unit where branch_id=@branch";
        string CS = System.Web.Configuration.WebConfigurationManager.ConnectionStrings["myConnectionString"].ConnectionString;
        using (SqlConnection con = new SqlConnection(CS))
        {
            SqlDataAdapter da = new SqlDataAdapter(sql, CS);
            da.SelectCommand.Parameters.AddWithValue("@branch", branch.SelectedItem.Value);
            DataSet ds = new DataSet();
            da.Fill(ds, "Unit");
            unit.DataSource = ds;
            unit.DataTextField = "unitsize";
            unit.DataValueField = "unitid";
            unit.DataBind();
        }
    }

    /// <summary>
    /// Choosing a category reloads all three lower lists. Since they are filtered only by branch,
    /// they show the same entries for every category of that branch.
    /// </summary>
    protected void cat_SelectedIndexChanged1(object sender, EventArgs e)
    {
        item.Items.Clear();
        unit.Items.Clear();
        get_subcat();
        get_item();
        get_unit();
    }

    protected void get_cat()
    {
        cat.Items.Clear();
        // DataBind keeps this single-space entry only when the list's AppendDataBoundItems is
        // true.
        cat.Items.Add(" ");
        var sql = "select catid, catname from Category where branchid =@branch and Isdeal='0'";
        string CS = System.Web.Configuration.WebConfigurationManager.ConnectionStrings["myConnectionString"].ConnectionString;
        using (SqlConnection con = new SqlConnection(CS))
        {
            SqlDataAdapter da = new SqlDataAdapter(sql, con);
            // Only non-deal categories of the selected branch are listed, matching the Isdeal '0'
            // rows that an import creates.
            da.SelectCommand.Parameters.AddWithValue("@branch", branch.SelectedItem.Value);
            DataSet ds = new DataSet();
            da.Fill(ds, "Category");
            cat.DataSource = ds;
            cat.DataBind();
        }
    }

    /// <summary>
    /// Also called from Page_Load, so the category list is refilled on first load and on every
    /// branch change.
    /// </summary>
    protected void branch_SelectedIndexChanged(object sender, EventArgs e)
    {
        get_cat();
    }

    protected void get_branch()
    {
        // Every shop is listed, and its branchid is the value that all other queries filter on.
        var SelectAll = "select branchid, shopname from Shop";
        string CS = System.Web.Configuration.WebConfigurationManager.ConnectionStrings["myConnectionString"].ConnectionString;
        using (SqlConnection con = new SqlConnection(CS))
        {
            SqlDataAdapter dd = new SqlDataAdapter(SelectAll, con);
            DataSet ds = new DataSet();
            dd.Fill(ds, "Shop");
            branch.DataSource = ds;
            this.branch.DataBind();
        }
    }




    protected void btnsubcat_Click(object sender, EventArgs e)
    {
        // An empty name adds nothing. No lookup comes before the insert, so a name that already
        // exists for the branch is inserted again.
        if (addc.Text != "")
        {
            string isql = "insert into Subcategory(subcatname,branch_id) values(@name,@branch)";


            string CS = System.Web.Configuration.WebConfigurationManager.ConnectionStrings["myConnectionString"].ConnectionString;
            SqlConnection conn = new SqlConnection(CS);
            using (conn)
            {
                conn.Open();
                SqlCommand cmnd2 = new SqlCommand(isql, conn);
                cmnd2.Parameters.AddWithValue("@name", addc.Text);
                cmnd2.Parameters.AddWithValue("@branch", branch.SelectedItem.Value);
                cmnd2.ExecuteNonQuery();

                conn.Close();
            }
            // Rebinding shows the new subcategory in the list.
            get_subcat();
        }
    }
        protected void btnitem_Click(object sender, EventArgs e)
        {
            if (adda.Text != "")
            {
                // The item is stored with the text of desc as its description, even when that box
                // is empty.
                string isql = "insert into Item(itemname,description,branch_id) values(@name,@description,@branch)";
                
            string CS = System.Web.Configuration.WebConfigurationManager.ConnectionStrings["myConnectionString"].ConnectionString;
                SqlConnection conn = new SqlConnection(CS);
                using (conn)
                {
                    conn.Open();
            SqlCommand cmnd2 = new SqlCommand(isql, conn);
            cmnd2.Parameters.AddWithValue("@name", adda.Text);
            cmnd2.Parameters.AddWithValue("@description", desc.Text);
            cmnd2.Parameters.AddWithValue("@branch", branch.SelectedItem.Value);
            cmnd2.ExecuteNonQuery();

            conn.Close();
                }
                get_item();
            }
        }
    protected void btnunit_Click(object sender, EventArgs e)
    {
        if (addb.Text != "")
        {
            // The id of the unit that this click inserts; the catch deletes that unit.
            string id = "";
            // The unit is inserted first and its id read back; then the Concat row uses the
            // selected category, subcategory and item. If one of those lists has no selected item,
            // SelectedItem is null and reading Value throws. The catch then deletes the unit just
            // inserted and shows an alert. For example, if unit 12 is inserted while the item list
            // is empty, Concat is never written and unit 12 is removed.
            try
            {
                string isql = "insert into Unit(unitsize,price,available,branch_id) values(@unitsize,@price,'1',@branch); select scope_identity()";
                string CS = System.Web.Configuration.WebConfigurationManager.ConnectionStrings["myConnectionString"].ConnectionString;
                SqlConnection conn = new SqlConnection(CS);
                using (conn)
                {
                    conn.Open();
                    SqlCommand cmnd = new SqlCommand(isql, conn);
                    cmnd.Parameters.AddWithValue("@unitsize", addb.Text);
                    cmnd.Parameters.AddWithValue("@price", price.Text);
                    cmnd.Parameters.AddWithValue("@branch", branch.SelectedItem.Value);
                    // scope_identity gives the new unitid, which is kept in id so the catch can
                    // remove it.
                    id = cmnd.ExecuteScalar().ToString();

                    string sql3 = "insert into Concat(catid,subcatid,itemid,unitid) values(@catid,@subcatid,@itemid,@unitid)";
                    SqlCommand cmnd3 = new SqlCommand(sql3, conn);
                    cmnd3.Parameters.AddWithValue("@catid", cat.SelectedItem.Value);
                    cmnd3.Parameters.AddWithValue("@subcatid", subcat.SelectedItem.Value);
                    cmnd3.Parameters.AddWithValue("@itemid", item.SelectedItem.Value);
                    cmnd3.Parameters.AddWithValue("@unitid", id);
                    cmnd3.ExecuteNonQuery();

                    conn.Close();
                }
                // The unit list is rebound only after both inserts succeed.
                get_unit();
            }
            catch (NullReferenceException)
            {
                string CS = System.Web.Configuration.WebConfigurationManager.ConnectionStrings["myConnectionString"].ConnectionString;
                SqlConnection conn = new SqlConnection(CS);
                using (conn)
                {
                    conn.Open();
                    // Uses the id set in the try block. A new connection is opened because the
                    // using block above closed the first one as the exception left it.
                    string isql = "delete from Unit where unitid=@unitid";
                    SqlCommand cmnd1 = new SqlCommand(isql, conn);
                    cmnd1.Parameters.AddWithValue("@unitid", id);
                    cmnd1.ExecuteNonQuery();

                    conn.Close();

                    ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('Select a valid options from Subcategory and Item then press ADD !!')", true);
                }
            }
            
                                
        }
    } 

    protected void subcat_SelectedIndexChanged(object sender, EventArgs e)
    {

    }
    protected void item_SelectedIndexChanged(object sender, EventArgs e)
    {

    }
    
}
