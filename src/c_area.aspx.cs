/*
 * Manages which areas a branch delivers to, either one link at a time from dropdowns or in bulk
 * from an uploaded .xlsx sheet. On first load the branch list is bound first, because the city,
 * area and branch-area lists are filtered by the selected branch or city. The bulk path saves the
 * upload, reads its first sheet into a DataTable, then walks each row column by column. For each
 * row it looks up or inserts the city, area and branch area, then creates a branch_concat link
 * row. Ids pass between columns through the Text of the temp1–temp4 controls, so the column order
 * in the sheet matters.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.Configuration;
using System.Web.UI;
using System.Data.OleDb;
using System.Text;
using System.Collections.Generic;
using System.IO;

public partial class c_area : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
       
        // Binding only on the first request keeps the user's selections across postbacks;
        // rebinding on every postback would reset them before the click handlers read
        // SelectedItem.
        if (!IsPostBack)
        {
            // Runs first because get_barea reads branch.SelectedItem, which has no value until
            // this list is bound.
            get_branch();
            // Calls the change handler directly to fill the city and branch-area lists for the
            // default branch, since no change event fires on the first load.
            branch_SelectedIndexChanged(this, EventArgs.Empty);
            get_barea();
           
        }
        
    } 
    /*===============================Startup by Excel Sheet=============================*/
  private DataTable ReadExcelRecords(string path)
    {
        // Opens the workbook through OLE DB and reads every row of the first sheet listed by the
        // schema table into a DataTable named after that sheet. It also binds that table to
        // GridView1, so the imported rows are shown on the page.
        string connectionString = GetConnectionString(path);                
        DataTable dtexcelRecords = new DataTable();
        string sheetName;
        using (OleDbConnection excelconn = new OleDbConnection(connectionString))
        {
            excelconn.Open();
            OleDbCommand cmd = new OleDbCommand();
            DataTable dtExcelSheetName = excelconn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
            // Only the first entry of the schema table is read, and other sheets are ignored; a
            // schema table with no rows makes this indexer throw.
            sheetName = dtExcelSheetName.Rows[0]["TABLE_NAME"].ToString();      
            cmd.Connection = excelconn;
            // The schema name is bracketed, so sheet names containing spaces still parse as a
            // table name.
            cmd.CommandText = "SELECT * FROM [" + sheetName + "]";
            dtexcelRecords.TableName = sheetName;
            OleDbDataAdapter sda = new OleDbDataAdapter(cmd);            
            // The connection string has no HDR setting, so the provider takes the first sheet row
            // as headers and names the columns from it; insertrecords matches those names exactly.
            sda.Fill(dtexcelRecords);
            GridView1.DataSource = dtexcelRecords;
            GridView1.DataBind();
            cmd = null;
            excelconn.Close();
        }      
         return dtexcelRecords;
    }  
   /// <summary>
   /// Builds the OLE DB connection string for the .xlsx file at path by appending each dictionary
   /// entry as key=value followed by a semicolon. The Excel 12.0 XML extended property tells the
   /// ACE provider to read the .xlsx format.
   /// </summary>
   private string GetConnectionString(string path)
    {              
        Dictionary<string, string> props = new Dictionary<string, string>();
        props["Provider"] = "Microsoft.ACE.OLEDB.12.0;";
        props["Extended Properties"] = "Excel 12.0 XML";
        props["Data Source"] = path;
        StringBuilder sb = new StringBuilder();
        foreach (KeyValuePair<string, string> prop in props)
        {
            sb.Append(prop.Key);
            sb.Append('=');
            sb.Append(prop.Value);
            sb.Append(';');
        }
        return sb.ToString();
    }
protected void Button1_Click(object sender, EventArgs e)
    {
        // A selected item whose text is exactly one space counts as no branch. The bulk import
        // needs a branch because every branch area and link row created from the sheet is tied to
        // branch.SelectedItem.Value.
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
        // Only the name part of the uploaded path is kept. Its extension is compared
        // case-insensitively, so .XLSX passes too.
        string filename = Path.GetFileName(FileUpload1.FileName);
        if (!string.Equals(Path.GetExtension(filename), ".xlsx", StringComparison.OrdinalIgnoreCase))
        {
            ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('Wrong file selected !!')", true);
            return;
        }
        // The saved copy gets a new GUID name instead of the uploaded name, so two uploads at the
        // same time cannot overwrite each other; the ~/imports/ folder must exist and be writable.
        string path = Server.MapPath("~/imports/") + Guid.NewGuid() + ".xlsx";
        FileUpload1.SaveAs(path);
        DataTable dt = ReadExcelRecords(path);
        // The temp file is removed once its rows are in memory, before any database work starts.
        File.Delete(path);
        if (dt != null)
        {
            insertrecords(dt);
        }
        else 
        {
            ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('Wrong file selected !!')", true);
        }
    }
    /// <summary>
    /// Imports rows in sheet order over one open connection. For each row the columns are visited
    /// in table order and matched by exact name. City, Area and BranchArea each look up an existing
    /// id and insert a new row when none is found; BranchArea also adds a branch_concat link, and
    /// the three delivery columns update that link. Columns with any other name are skipped.
    /// </summary>
    protected void insertrecords(DataTable dt)
    {
    string connectionString = WebConfigurationManager.ConnectionStrings["myConnectionString"].ConnectionString;
        using (SqlConnection con = new SqlConnection(connectionString))
        {
        con.Open();
        foreach (DataRow dr in dt.Rows)
        {
            foreach (DataColumn dc in dt.Columns)
            {
                // The City id is left in temp1.Text for the Area column of the same row, so City
                // must come before Area in the sheet.
                if (dc.ToString() == "City")
                {                    
                    string ct = dr[dc].ToString();                  
                    string sql1 = "select city_id from tbl_city where city_name=@city_name";
                    string sql2 = "insert into tbl_city(city_name) values(@city_name); select scope_identity()";
                    try
                    {
                        using (SqlCommand cmd = new SqlCommand(sql1, con))
                        {
                            cmd.Parameters.AddWithValue("@city_name", ct);
                            // ExecuteScalar returns null when no city has this name, and calling
                            // ToString on null throws NullReferenceException. The catch below
                            // treats that as "not found" and inserts the city instead. Example:
                            // for an unknown city the insert's SCOPE_IDENTITY returns the new id,
                            // say 7, so temp1.Text becomes "7".
                            temp1.Text = cmd.ExecuteScalar().ToString();
                        }
                        
                    }
                    catch (NullReferenceException)
                    {
                        using (SqlCommand cmd = new SqlCommand(sql2, con))
                        {
                            cmd.Parameters.AddWithValue("@city_name", ct);
                            temp1.Text = cmd.ExecuteScalar().ToString();
                        }
                    }
                }
                // Areas are matched by name within the city held in temp1, so the same area name
                // under two cities gives two rows. The resulting id goes to temp2 for the link
                // row.
                if (dc.ToString() == "Area")
                {
                    string ar = dr[dc].ToString();
                    string sql1 = "select area_id from tbl_area where area_name=@area_name and city_id=@city_id";
                    string sql2 = "insert into tbl_area(area_name,city_id) values(@area_name,@city_id); select scope_identity()";
                    try
                    {
                        using (SqlCommand cmd = new SqlCommand(sql1, con))
                        {
                            cmd.Parameters.AddWithValue("@area_name", ar);
                            cmd.Parameters.AddWithValue("@city_id", temp1.Text);
                            temp2.Text = cmd.ExecuteScalar().ToString();
                        }
                        
                    }
                    catch (NullReferenceException)
                    {
                        using (SqlCommand cmd = new SqlCommand(sql2, con))
                        {
                            cmd.Parameters.AddWithValue("@area_name", ar);
                            cmd.Parameters.AddWithValue("@city_id", temp1.Text);
                            temp2.Text = cmd.ExecuteScalar().ToString();
                        }
                    }
                }
                // Branch areas are matched by name within the selected branch, so one name can
                // exist once per branch. The id goes to temp3.
                if (dc.ToString() == "BranchArea")
                {
                    string ba = dr[dc].ToString();
                    string sql1 = "select brancharea_id from tbl_brancharea where brancharea_name=@brancharea_name and branch_id=@branch_id";
                    string sql2 = "insert into tbl_brancharea(brancharea_name,branch_id) values(@brancharea_name,@branch_id); select scope_identity()";
                    try
                    {
                        using (SqlCommand cmd = new SqlCommand(sql1, con))
                        {
                            cmd.Parameters.AddWithValue("@brancharea_name", ba);
                            cmd.Parameters.AddWithValue("@branch_id", branch.SelectedItem.Value);
                            temp3.Text = cmd.ExecuteScalar().ToString();
                        }
                        
                    }
                    catch (NullReferenceException)
                    {
                        using (SqlCommand cmd = new SqlCommand(sql2, con))
                        {
                            cmd.Parameters.AddWithValue("@brancharea_name", ba);
                            cmd.Parameters.AddWithValue("@branch_id", branch.SelectedItem.Value);
                            temp3.Text = cmd.ExecuteScalar().ToString();
                        }
                    }
                    // Each sheet row that reaches this column gets a new branch_concat row joining
                    // the area in temp2, the branch area in temp3 and the selected branch. Its
                    // identity goes to temp4 so the delivery columns can update this row.
                    string sql3 = "insert into branch_concat(area_id,brancharea_id,branch_id) values(@area_id,@brancharea_id,@branch_id); select scope_identity()";
                    using (SqlCommand cmd5 = new SqlCommand(sql3, con))
                    {
                        cmd5.Parameters.AddWithValue("@area_id", temp2.Text);
                        cmd5.Parameters.AddWithValue("@brancharea_id", temp3.Text);
                        cmd5.Parameters.AddWithValue("@branch_id", branch.SelectedItem.Value);
                        temp4.Text = cmd5.ExecuteScalar().ToString();
                    }

                }
                if (dc.ToString() == "MinDelivery")
                {
                    string md = dr[dc].ToString();
                    // Sets one delivery field on the link row created by the BranchArea column,
                    // found through temp4, passing the cell's text as the value. MinDelivery,
                    // DeliveryCharge and DeliveryTime must therefore come after BranchArea.
                    string sql4 = "update branch_concat set min_delivery = @value where bcid = @bcid";
                    using (SqlCommand cmd = new SqlCommand(sql4, con))
                    {
                        cmd.Parameters.AddWithValue("@value", md);
                        cmd.Parameters.AddWithValue("@bcid", temp4.Text);
                        cmd.ExecuteNonQuery();
                    }
                }
                if (dc.ToString() == "DeliveryCharge")
                {
                    string md = dr[dc].ToString();
                    // Same pattern as MinDelivery, setting delivery_charge on the link row held in
                    // temp4.
                    string sql4 = "update branch_concat set delivery_charge = @value where bcid = @bcid";
                    using (SqlCommand cmd = new SqlCommand(sql4, con))
                    {
                        cmd.Parameters.AddWithValue("@value", md);
                        cmd.Parameters.AddWithValue("@bcid", temp4.Text);
                        cmd.ExecuteNonQuery();
                    }
                }
                // DeliveryTime is the end-of-row marker, so it must be the last recognised column
                // in the sheet.
                if (dc.ToString() == "DeliveryTime")
                {
                    string md = dr[dc].ToString();
                    string sql4 = "update branch_concat set delivery_time = @value where bcid = @bcid";
                    using (SqlCommand cmd = new SqlCommand(sql4, con))
                    {
                        cmd.Parameters.AddWithValue("@value", md);
                        cmd.Parameters.AddWithValue("@bcid", temp4.Text);
                        cmd.ExecuteNonQuery();
                    }

                    // Clearing the four carried ids ends the row. A row without a DeliveryTime
                    // column passes its ids on to the next row.
                    temp1.Text = "";
                    temp2.Text = "";
                    temp3.Text = "";
                    temp4.Text = "";
                }
                
              
              
                
            }
        }
        con.Close();
        }
    }
    /// <summary>
    /// Refreshes the city list and the branch-area list for the newly selected branch. The area
    /// list is not refilled here; it fills only when a city is chosen or an area or link is added.
    /// </summary>
    protected void branch_SelectedIndexChanged(object sender, EventArgs e)
    {
        get_city();
        get_barea();
    }
    /// <summary>
    /// Fills the branch dropdown from the Shop table. The SqlDataAdapter opens and closes its own
    /// connection from the connection string.
    /// </summary>
    protected void get_branch()
    {
         string strQuery = "select branchid, shopname from Shop";
        
        string strCon = WebConfigurationManager.ConnectionStrings["myConnectionString"].ConnectionString;
        using (SqlConnection con = new SqlConnection(strCon))
        {

            SqlDataAdapter da = new SqlDataAdapter(strQuery, strCon);
            DataSet ds = new DataSet();
            da.Fill(ds, "Shop");
            branch.DataSource = ds;
           
            branch.DataBind();

        }
    }
    /// <summary>
    /// Lists every city with no filter; rebinding resets the selection to the first item.
    /// </summary>
    protected void get_city()
    {
         string strQuery = "select city_id,city_name from tbl_city  " ;
        string strCon = WebConfigurationManager.ConnectionStrings["myConnectionString"].ConnectionString;
        using (SqlConnection con = new SqlConnection(strCon))
        {

            SqlDataAdapter da = new SqlDataAdapter(strQuery, strCon);
            DataSet ds = new DataSet();
            da.Fill(ds, "tbl_city");
            city.DataSource = ds;
            city.DataTextField = "city_name";
            city.DataValueField = "city_id";
          
            city.DataBind();

        }
    }
    /// <summary>
    /// Lists the areas of the selected city that the selected branch is not yet linked to through
    /// branch_concat, so an area drops out of this list once it is linked. Throws
    /// NullReferenceException when either list has no selected item.
    /// </summary>
    protected void get_area()
    {
        string strQuery = "select area_id,area_name from tbl_area where city_id=@city_id and area_id not in (select area_id from branch_concat where branch_id=@branch_id) " ;
        string strCon = WebConfigurationManager.ConnectionStrings["myConnectionString"].ConnectionString;
        using (SqlConnection con = new SqlConnection(strCon))
        {
            
            SqlDataAdapter da = new SqlDataAdapter(strQuery, strCon);
            da.SelectCommand.Parameters.AddWithValue("@city_id", city.SelectedItem.Value);
            da.SelectCommand.Parameters.AddWithValue("@branch_id", branch.SelectedItem.Value);
            DataSet ds = new DataSet();
            da.Fill(ds, "tbl_area");
            areas.DataSource = ds;
            areas.DataTextField = "area_name";
            areas.DataValueField = "area_id";

            areas.DataBind();

        }
    }
    /// <summary>
    /// Lists only the branch areas that belong to the selected branch.
    /// </summary>
    protected void get_barea()
    {
        string strQuery = "select brancharea_id,brancharea_name from tbl_brancharea where branch_id=@branch_id " ;
        string strCon = WebConfigurationManager.ConnectionStrings["myConnectionString"].ConnectionString;
        using (SqlConnection con = new SqlConnection(strCon))
        {

            SqlDataAdapter da = new SqlDataAdapter(strQuery, strCon);
            da.SelectCommand.Parameters.AddWithValue("@branch_id", branch.SelectedItem.Value);
            DataSet ds = new DataSet();
            da.Fill(ds, "tbl_brancharea");
            brarea.DataSource = ds;
            brarea.DataTextField = "brancharea_name";
            brarea.DataValueField = "brancharea_id";

            brarea.DataBind();

        }
    }
    /// <summary>
    /// Links the selected area and branch area to the selected branch, passing the typed delivery
    /// values as text. If any list has no selection, SelectedItem is null and the resulting
    /// NullReferenceException shows the alert instead.
    /// </summary>
    protected void submit_Click(object sender, EventArgs e)
    {
        try
        {
            string sql = "insert into branch_concat(area_id,brancharea_id,branch_id,min_delivery,delivery_charge,delivery_time) values(@area_id,@brancharea_id,@branch_id,@min_delivery,@delivery_charge,@delivery_time)";
            string connectionString = WebConfigurationManager.ConnectionStrings["myConnectionString"].ConnectionString;
            using (SqlConnection con = new SqlConnection(connectionString))
            {
            con.Open();

            using (SqlCommand cmd = new SqlCommand(sql, con))
            {
                cmd.Parameters.AddWithValue("@area_id", areas.SelectedItem.Value);
                cmd.Parameters.AddWithValue("@brancharea_id", brarea.SelectedItem.Value);
                cmd.Parameters.AddWithValue("@branch_id", branch.SelectedItem.Value);
                cmd.Parameters.AddWithValue("@min_delivery", dmin.Text);
                cmd.Parameters.AddWithValue("@delivery_charge", dcharge.Text);
                cmd.Parameters.AddWithValue("@delivery_time", dtime.Text);
                cmd.ExecuteNonQuery();
            }

            con.Close();
            }
            // Rebinding the areas afterwards removes the area just linked, since get_area excludes
            // areas already in branch_concat for this branch.
            get_area();
        }
        catch (NullReferenceException)
        {
            ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('Select a valid option from list boxes then press submit !!')", true);
        }
    }
    protected void city_SelectedIndexChanged(object sender, EventArgs e)
    {
        get_area();
    }

    /// <summary>
    /// Adds a city from the text box, then rebinds the city list so it appears at once.
    /// </summary>
    protected void btncity_Click(object sender, EventArgs e)
    {

        string sql = "insert into tbl_city(city_name) values(@city_name)";
        string connectionString = WebConfigurationManager.ConnectionStrings["myConnectionString"].ConnectionString;
        using (SqlConnection con = new SqlConnection(connectionString))
        {
        con.Open();
        using (SqlCommand cmd = new SqlCommand(sql, con))
        {
            cmd.Parameters.AddWithValue("@city_name", addc.Text);
            cmd.ExecuteNonQuery();
        }
        con.Close();
        }
        get_city();
    }
    /// <summary>
    /// Adds an area under the selected city, then rebinds the areas. The new area shows up because
    /// it has no branch_concat link yet.
    /// </summary>
    protected void btnarea_Click(object sender, EventArgs e)
    {

        string sql = "insert into tbl_area(area_name,city_id) values(@area_name,@city_id)";
        string connectionString = WebConfigurationManager.ConnectionStrings["myConnectionString"].ConnectionString;
        using (SqlConnection con = new SqlConnection(connectionString))
        {
        con.Open();
        using (SqlCommand cmd = new SqlCommand(sql, con))
        {
            cmd.Parameters.AddWithValue("@area_name", adda.Text);
            cmd.Parameters.AddWithValue("@city_id", city.SelectedItem.Value);
            cmd.ExecuteNonQuery();
        }
        con.Close();
        }
        get_area();
    }

}
