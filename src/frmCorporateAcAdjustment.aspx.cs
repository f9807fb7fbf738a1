/*
 * Lets a user apply split ("S") or bonus ("B") corporate-action adjustments to holdings of one
 * scrip and account, with the type chosen in ddltype. Show asks a stored procedure whether the
 * selection may proceed and then loads candidate client rows through BindGrid. Generate packs the
 * ticked grid rows into an XML table for the adjustment procedure, and Button1 runs a delete
 * procedure. All three read the same hidden scrip, ISIN and account fields plus the session
 * company, segment and financial year. The grid is reloaded through BindGrid after a passing
 * check, a generate that affected rows, or a delete.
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

public partial class management_DeliveryCorporateAcAdjustment : System.Web.UI.Page
{

    /// <summary>
    /// In this class it only supplies the server date that seeds the date pickers; every query
    /// below opens its own SqlConnection from the same DBConnectionDefault setting.
    /// </summary>
    DBEngine oDBEngine = new DBEngine(System.Configuration.ConfigurationManager.AppSettings["DBConnectionDefault"]);
    Converter oconverter = new Converter();
    /// <summary>
    /// Holds the count returned by the latest ExecuteNonQuery; like every field here it is rebuilt
    /// on each request, so nothing in it survives a postback.
    /// </summary>
    int NoofRowsAffect;
    /// <summary>
    /// Shared result set filled by BindGrid: table 0 feeds the grid and, for bonus, table 1 row 0
    /// holds the footer totals. btnShow_Click declares its own local DataSet instead of using this
    /// one.
    /// </summary>
    DataSet ds = new DataSet();

    protected void Page_Load(object sender, EventArgs e)
    {
        // Dates are seeded only on the first request so the user's chosen dates survive postbacks;
        // all three start at the server date with the edit format taken from Converter.
        if (!IsPostBack)
        {
            dtRecordDate.EditFormatString = oconverter.GetDateFormat("Date");
            dtRecordDate.Value = Convert.ToDateTime(oDBEngine.GetDate());
            DtTransaction.EditFormatString = oconverter.GetDateFormat("Date");
            DtTransaction.Value = Convert.ToDateTime(oDBEngine.GetDate());
            dtExDate.EditFormatString = oconverter.GetDateFormat("Date");
            dtExDate.Value = Convert.ToDateTime(oDBEngine.GetDate());
            // Runs the client functions height and Page_Load once the first render finishes.
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "JS", "<script language='JavaScript'>height();</script>");
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "JS1", "<script language='JavaScript'>Page_Load();</script>");
        }
    }
    /// <summary>
    /// Gatekeeper for Show: a stored procedure checks the current selection, and only the first
    /// cell of its first row decides what happens next.
    /// </summary>
    protected void btnShow_Click(object sender, EventArgs e)
    {
        
        DataSet ds = new DataSet();
        using (SqlConnection cnn = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = cnn;
            cmd.CommandText = "CorporateActionCheckforSecondTime";

            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@compID", Session["LastCompany"].ToString());
            cmd.Parameters.AddWithValue("@segment", Session["usersegid"].ToString());
            cmd.Parameters.AddWithValue("@productID", txtScrip_hidden.Value);
            cmd.Parameters.AddWithValue("@ISinNew", txtNewISIN_hidden.Value);
            cmd.Parameters.AddWithValue("@ISinOld", txtOldISIN_hidden.Value);
            cmd.Parameters.AddWithValue("@account", txtSelectedAccount_hidden.Value);
            cmd.Parameters.AddWithValue("@finyear", HttpContext.Current.Session["LastFinYear"]);
            // The record date is sent as a short date string in the server's current culture, not
            // as a DateTime value.
            cmd.Parameters.AddWithValue("@date", Convert.ToDateTime(dtRecordDate.Value).ToShortDateString());
            cmd.Parameters.AddWithValue("@AdjType", ddltype.SelectedItem.Value);
            SqlDataAdapter adp = new SqlDataAdapter();
            adp.SelectCommand = cmd;
            // A timeout of 0 lets the command run with no time limit.
            cmd.CommandTimeout = 0;
            ds.Reset();
            adp.Fill(ds);
            adp.Dispose();
        }
        // "2" loads the grid and "1" raises the client AlertMessage; any other value leaves the
        // page as it was. At least one row must come back or the indexing throws.
        if (ds.Tables[0].Rows[0][0].ToString() == "2")
        {
            BindGrid();
        }
        else if (ds.Tables[0].Rows[0][0].ToString() == "1")
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "JS2", "AlertMessage();", true);
        }
    }

    protected void grdCorporateAction_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        // The header select-all checkbox calls client SelectAll with its own rendered ClientID,
        // which is known only at bind time.
        if (e.Row.RowType == DataControlRowType.Header)
        {
            ((CheckBox)e.Row.FindControl("cbSelectAll")).Attributes.Add("onclick", "javascript:SelectAll('" +
             ((CheckBox)e.Row.FindControl("cbSelectAll")).ClientID + "')");
        }
        // BindGrid writes ValBonus before calling DataBind, so during a bonus bind the footer
        // label already sees the current total; nothing in this class clears the value for split
        // binds.
        if (e.Row.RowType == DataControlRowType.Footer && ViewState["ValBonus"] != null)
        {
            Label lblvalw = (Label)e.Row.FindControl("lbTransFerTotal");
            lblvalw.Text = ViewState["ValBonus"].ToString();
        }

    }
    /// <summary>
    /// Builds one XML batch from the ticked grid rows and posts it in a single call. Cells are
    /// filled by index, so each index below must keep matching this column order.
    /// </summary>
    protected void btnGenerate_Click(object sender, EventArgs e)
    {
        // Stays null when no row is ticked or the type is neither S nor B, and is passed to the
        // procedure as it is.
        string type = null;
        DataTable dt = new DataTable();
        dt.Columns.Add(new DataColumn("CustomerID", typeof(string)));
        dt.Columns.Add(new DataColumn("BranchID", typeof(string)));
        dt.Columns.Add(new DataColumn("ProductID", typeof(string)));
        dt.Columns.Add(new DataColumn("ISINOld", typeof(string)));
        dt.Columns.Add(new DataColumn("QtyOld", typeof(decimal)));
        dt.Columns.Add(new DataColumn("OwnAccSource", typeof(string)));
        dt.Columns.Add(new DataColumn("ISINNew", typeof(string)));
        dt.Columns.Add(new DataColumn("QtyNew", typeof(decimal)));
        dt.Columns.Add(new DataColumn("OwnAccTarget", typeof(string)));
        dt.Columns.Add(new DataColumn("SettlementNumberS", typeof(string)));
        dt.Columns.Add(new DataColumn("SettlementTypeS", typeof(string)));
        dt.Columns.Add(new DataColumn("SettlementNumberT", typeof(string)));
        dt.Columns.Add(new DataColumn("SettlementTypeT", typeof(string)));
        dt.Columns.Add(new DataColumn("Excess", typeof(decimal)));

        foreach (GridViewRow gr in grdCorporateAction.Rows)
        {
            Label lblid = (Label)gr.FindControl("lblID");
            Label lblbranch = (Label)gr.FindControl("lblBranch");
            Label lblsumqty = (Label)gr.FindControl("lblsumqty");
            TextBox txtAdj = (TextBox)gr.FindControl("txtAdj");
            Label lblsettNumber = (Label)gr.FindControl("lblSettNumber");
            Label lblsettType = (Label)gr.FindControl("lblSettType");
            Label lblExcess = (Label)gr.FindControl("lblExcess");
            CheckBox chkDelivery = (CheckBox)gr.FindControl("ChkDelivery");
            if (chkDelivery.Checked)
            {
                // A split posts two rows per ticked client: a source row with the old ISIN, old
                // quantity, account and settlement, then a target row with the new ISIN, converted
                // quantity, account and settlement. "a" and 0 fill the unused side of each row.
                if (ddltype.SelectedItem.Value == "S")
                {
                    DataRow myDataRow = dt.NewRow();
                    myDataRow[0] = lblid.Text;
                    myDataRow[1] = lblbranch.Text;
                    myDataRow[2] = txtScrip_hidden.Value;
                    myDataRow[3] = txtOldISIN_hidden.Value;
                    myDataRow[4] = lblsumqty.Text;
                    myDataRow[5] = txtSelectedAccount_hidden.Value;
                    myDataRow[6] = "a";
                    myDataRow[7] = "0";
                    myDataRow[8] = "a";
                    myDataRow[9] = lblsettNumber.Text;
                    myDataRow[10] = lblsettType.Text;
                    myDataRow[11] = "a";
                    myDataRow[12] = "a";
                    myDataRow[13] = lblExcess.Text;
                    dt.Rows.Add(myDataRow);

                    DataRow myDataRow1 = dt.NewRow();
                    myDataRow1[0] = lblid.Text;
                    myDataRow1[1] = lblbranch.Text;
                    myDataRow1[2] = txtScrip_hidden.Value;
                    myDataRow1[3] = "a";
                    myDataRow1[4] = "0";
                    myDataRow1[5] = "a";
                    myDataRow1[6] = txtNewISIN_hidden.Value;
                    // The new quantity is the old quantity times txtRate2 divided by txtRate1; for
                    // example, 100 shares with txtRate1 2 and txtRate2 10 give 100 * (10 / 2) =
                    // 500. Both boxes must parse as decimals and txtRate1 must not be zero.
                    myDataRow1[7] = Convert.ToDecimal(lblsumqty.Text) * (Convert.ToDecimal(txtRate2.Text) / Convert.ToDecimal(txtRate1.Text));
                    myDataRow1[8] = txtSelectedAccount_hidden.Value;
                    myDataRow1[9] = "a";
                    myDataRow1[10] = "a";
                    myDataRow1[11] = lblsettNumber.Text;
                    myDataRow1[12] = lblsettType.Text;
                    myDataRow1[13] = lblExcess.Text;
                    dt.Rows.Add(myDataRow1);
                    type = "CS";
                }
                else if (ddltype.SelectedItem.Value == "B")
                {
                    // A bonus posts a single target-side row that reuses the old ISIN, and its
                    // quantity is whatever the user typed into txtAdj, so no rate arithmetic is
                    // applied.
                    DataRow myDataRow2 = dt.NewRow();
                    myDataRow2[0] = lblid.Text;
                    myDataRow2[1] = lblbranch.Text;
                    myDataRow2[2] = txtScrip_hidden.Value;
                    myDataRow2[3] = "a";
                    myDataRow2[4] = "0";
                    myDataRow2[5] = "a";
                    myDataRow2[6] = txtOldISIN_hidden.Value;
                    myDataRow2[7] = txtAdj.Text;
                    myDataRow2[8] = txtSelectedAccount_hidden.Value;
                    myDataRow2[9] = "a";
                    myDataRow2[10] = "a";
                    myDataRow2[11] = lblsettNumber.Text;
                    myDataRow2[12] = lblsettType.Text;
                    myDataRow2[13] = lblExcess.Text;
                    dt.Rows.Add(myDataRow2);
                    type = "CB";
                }
            }

        }

        // Converter turns the table into the XML string the adjustment procedure takes as
        // @ActionAdjData; an empty table is still sent when nothing was ticked.
        string strdt = oconverter.ConvertDataTableToXML(dt);

        using (SqlConnection cnn = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            try
            {
                SqlCommand cmds = new SqlCommand();
                cmds.Connection = cnn;
                cmds.CommandText = "CorporateActionAdjustment";
                cmds.CommandType = CommandType.StoredProcedure;
                cmds.Parameters.AddWithValue("@ActionAdjData", strdt);
                cmds.Parameters.AddWithValue("@createuser", Session["userid"].ToString());
                cmds.Parameters.AddWithValue("@finyear", HttpContext.Current.Session["LastFinYear"]);
                cmds.Parameters.AddWithValue("@compID", Session["LastCompany"].ToString());
                cmds.Parameters.AddWithValue("@date", Convert.ToDateTime(dtRecordDate.Value).ToShortDateString());
                // Segment and exchange segment are sent as integers, so these session values must
                // hold numeric text.
                cmds.Parameters.AddWithValue("@segment", Convert.ToInt32(Session["usersegid"].ToString()));
                cmds.Parameters.AddWithValue("@Type", type);
                cmds.Parameters.AddWithValue("@TranDate", Convert.ToDateTime(DtTransaction.Value).ToShortDateString());
                cmds.Parameters.AddWithValue("@ExDate", Convert.ToDateTime(dtExDate.Value).ToShortDateString());
                cmds.Parameters.AddWithValue("@ExSegmentID", Convert.ToInt32(Session["ExchangeSegmentID"].ToString()));
                cnn.Open();
                NoofRowsAffect = cmds.ExecuteNonQuery();
                cnn.Close();
                cnn.Dispose();

                // Success is judged by the affected-row count; a count of zero or below shows no
                // message and leaves the grid as it was.
                if (NoofRowsAffect > 0)
                {
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "JJ", "alert('Processing Successfully !!');", true);
                    BindGrid();
                }
            }
            finally
            {
                if (cnn != null)
                { cnn.Dispose(); }
            }
        }
    }
    /// <summary>
    /// Runs the delete procedure for the same scrip, ISIN pair, account, date and type that Show
    /// uses, then rebinds the grid whatever the procedure did.
    /// </summary>
    protected void Button1_Click(object sender, EventArgs e)
    {

        using (SqlConnection cnn = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = cnn;
            cmd.CommandText = "CorporateActionDelete";

            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@compID", Session["LastCompany"].ToString());
            cmd.Parameters.AddWithValue("@segment", Session["usersegid"].ToString());
            cmd.Parameters.AddWithValue("@productID", txtScrip_hidden.Value);
            cmd.Parameters.AddWithValue("@ISinNew", txtNewISIN_hidden.Value);
            cmd.Parameters.AddWithValue("@ISinOld", txtOldISIN_hidden.Value);
            cmd.Parameters.AddWithValue("@account", txtSelectedAccount_hidden.Value);
            cmd.Parameters.AddWithValue("@finyear", HttpContext.Current.Session["LastFinYear"]);
            cmd.Parameters.AddWithValue("@date", Convert.ToDateTime(dtRecordDate.Value).ToShortDateString());
            cmd.Parameters.AddWithValue("@createuser", Session["userid"].ToString());
            cmd.Parameters.AddWithValue("@AdjType", ddltype.SelectedItem.Value);
            cnn.Open();
            NoofRowsAffect = cmd.ExecuteNonQuery();
            cnn.Close();
            cnn.Dispose();
        }
        BindGrid();

    }
    /// <summary>
    /// Reloads the grid for the current filters into the shared ds, then switches the visible
    /// columns and the footer by adjustment type.
    /// </summary>
    public void BindGrid()
    {
        using (SqlConnection cnn = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = cnn;
            cmd.CommandText = "[CorporateActionAdjShow]";

            cmd.CommandType = CommandType.StoredProcedure;
            // Unlike the other calls, the record date goes here as the raw editor value rather
            // than as a formatted string.
            cmd.Parameters.AddWithValue("@fromdate", dtRecordDate.Value);
            cmd.Parameters.AddWithValue("@segment", Session["usersegid"].ToString());
            cmd.Parameters.AddWithValue("@Companyid", Session["LastCompany"].ToString());
            cmd.Parameters.AddWithValue("@Finyear", HttpContext.Current.Session["LastFinYear"]);
            cmd.Parameters.AddWithValue("@productid", txtScrip_hidden.Value);
            cmd.Parameters.AddWithValue("@accountid", txtSelectedAccount_hidden.Value);
            cmd.Parameters.AddWithValue("@ISIN", txtOldISIN_hidden.Value);
            // The rate parameters are crossed: @rate1 takes txtRate2 and @rate2 takes txtRate1, so
            // swapping them here would change what the procedure computes.
            cmd.Parameters.AddWithValue("@rate1", txtRate2.Text);
            cmd.Parameters.AddWithValue("@rate2", txtRate1.Text);
            cmd.Parameters.AddWithValue("@Type", ddltype.SelectedItem.Value);
            SqlDataAdapter adp = new SqlDataAdapter();
            adp.SelectCommand = cmd;
            cmd.CommandTimeout = 0;
            // Reset drops tables from any earlier fill in this request, so indexes 0 and 1 refer
            // only to this call's results.
            ds.Reset();
            adp.Fill(ds);
            adp.Dispose();
        }
        if (ddltype.SelectedItem.Value == "B")
        {
            // For bonus the procedure must return a second table with at least one row. Cell 0
            // reaches the footer label through RowDataBound, so it must be stored before DataBind;
            // cell 1 becomes the footer text in column 2 below.
            ViewState["ValBonus"] = ds.Tables[1].Rows[0][0].ToString();
        }
        grdCorporateAction.DataSource = ds.Tables[0];
        grdCorporateAction.DataBind();

        if (ddltype.SelectedItem.Value == "S")
        {
            // Column 3 is shown only for bonus and column 7 only for split.
            grdCorporateAction.Columns[3].Visible = false;
            grdCorporateAction.Columns[7].Visible = true;
        }
        else if (ddltype.SelectedItem.Value == "B" && grdCorporateAction.FooterRow != null)
        {
            // This styling runs only when the grid rendered a footer row; a bonus bind with no
            // footer leaves the column visibility from the previous bind.
            grdCorporateAction.Columns[3].Visible = true;
            grdCorporateAction.Columns[7].Visible = false;
            grdCorporateAction.FooterRow.Cells[1].Text = "Total";
            grdCorporateAction.FooterRow.Cells[2].Text = ds.Tables[1].Rows[0][1].ToString();
            grdCorporateAction.FooterRow.Cells[1].HorizontalAlign = HorizontalAlign.Left;
            grdCorporateAction.FooterRow.Cells[3].HorizontalAlign = HorizontalAlign.Left;
            grdCorporateAction.FooterRow.Cells[2].HorizontalAlign = HorizontalAlign.Left;
            grdCorporateAction.FooterRow.Cells[1].ForeColor = System.Drawing.Color.White;
            grdCorporateAction.FooterRow.Cells[3].ForeColor = System.Drawing.Color.White;
            grdCorporateAction.FooterRow.Cells[2].ForeColor = System.Drawing.Color.White;
            grdCorporateAction.FooterRow.Cells[1].Font.Bold = true;
            grdCorporateAction.FooterRow.Cells[3].Font.Bold = true;
            grdCorporateAction.FooterRow.Cells[2].Font.Bold = true;
        }
        // The client Display function gets 1 when rows came back and 2 when the result is empty.
        if (ds.Tables[0].Rows.Count > 0)
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "JS2", "Display(1);", true);
        }
        else
        {
           ScriptManager.RegisterStartupScript(this, this.GetType(), "JS2", "Display(2);", true);            
        }
    }
}
