/*
 * Creates a branch and its shop login in one transaction. The branch row is inserted first, and
 * its new id, read back through SCOPE_IDENTITY, becomes the shop row's branchid. Both inserts
 * commit together or not at all.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;

public partial class c_campaign : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {

    }
    protected void submit_Click(object sender, EventArgs e)
    {
        try
        {
            // The new branch starts with last_oid, last_cid and last_rid each set to '1000'.
            string insSQL = "insert into tbl_branch(branch_name,last_oid,last_cid,last_rid,printen,printname,printip) values(@branch_name,'1000','1000','1000',@printen,@printname,@printip); select scope_identity()";
            /*for updating the sql table............**/
            string connectionString = WebConfigurationManager.ConnectionStrings["myConnectionString"].ConnectionString;
            using (SqlConnection con = new SqlConnection(connectionString))
            {
            con.Open();
            // If either insert throws, the transaction is disposed without Commit, which also
            // rolls back the branch insert.
            using (SqlTransaction tr = con.BeginTransaction())
            {
            using (SqlCommand b1 = new SqlCommand(insSQL, con, tr))
            {
                b1.Parameters.AddWithValue("@branch_name", branch.Text);
                b1.Parameters.AddWithValue("@printen", Print.SelectedItem.Value);
                b1.Parameters.AddWithValue("@printname", name.Text);
                b1.Parameters.AddWithValue("@printip", ip.Text);
                // The new branch id is kept in the hidden field br_id and read back for the shop
                // insert below.
                br_id.Value = b1.ExecuteScalar().ToString();
            }
            string insSQL2 = "insert into shop(shopname,shopno,username,pass,branchid) values(@shopname,@shopno,@username,@pass,@branchid)";
            using (SqlCommand s1 = new SqlCommand(insSQL2, con, tr))
            {
                s1.Parameters.AddWithValue("@shopname", company.Text);
                s1.Parameters.AddWithValue("@shopno", branchno.Text);
                s1.Parameters.AddWithValue("@username", user.Text);
                s1.Parameters.AddWithValue("@pass", pwd.Text);
                s1.Parameters.AddWithValue("@branchid", br_id.Value);
                s1.ExecuteNonQuery();
            }
            tr.Commit();
            }
            ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('Campaign Created Successfully')", true);
            con.Close();
            }
        }
        catch (NullReferenceException)
        {
            // Reached on a NullReferenceException, for example when Print has no selected item;
            // other exceptions are not caught here.
            ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('Please enter Valid info !!')", true);
        }
    }
}
