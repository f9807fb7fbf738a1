/*
 * Loads, edits and saves one row of Config_IPFTCharge, which holds a charge rate, a tax flag and
 * ledger account codes for a company, exchange segment and charge group. On first load, ShowForm
 * fills the controls from the row whose id is in the query string. When the id is "ADD", it
 * prepares a blank form from session values instead, and either way it records the key in
 * Session["KeyVal"]. btnSave_Click reads that key: a nonzero key copies the current row into
 * Config_IPFTCharge_Log with status 'U' and then updates it in place. A zero key inserts a new row
 * through the IPFTChargeInsert stored procedure, unless a row with the same start date already
 * exists. Two DevExpress callbacks rebind the sub-account combos for a chosen main account, and
 * the ICallbackEventHandler pair answers client lookups through the shared data field.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;

public partial class management_IPFT : System.Web.UI.Page, System.Web.UI.ICallbackEventHandler
{

    /// <summary>
    /// Reply built by RaiseCallbackEvent and returned by GetCallbackResult in the same callback
    /// request. It stays null when no command prefix matches or an account lookup returns no rows.
    /// </summary>
    string data;
    /// <summary>
    /// Reused by RaiseCallbackEvent to hold the result of its lookup query.
    /// </summary>
    DataTable DT = new DataTable();

    /// <summary>
    /// Built from the DBConnectionDefault app setting and used for every read and for the update
    /// path; only the insert opens its own SqlConnection.
    /// </summary>
    DBEngine oDBEngine = new DBEngine(ConfigurationSettings.AppSettings["DBConnectionDefault"]);
    Converter oconverter = new Converter();

    /// <summary>
    /// Set from the query string in ShowForm; stays 0 when no id is given.
    /// </summary>
    int ID;
    string[,] groupName;
    /// <summary>
    /// Filled by btnSave_Click before being concatenated into SQL or passed as parameters;
    /// lastmodifyuser and modifydate stay empty strings when a new row is inserted.
    /// </summary>
    string createdate, createuser, lastmodifyuser, modifydate, group;
    decimal taxrate, taxrate1;
    /// <summary>
    /// Account codes for the update; each is normalised to "0" when its combo text is "0" or empty.
    /// </summary>
    string segment, reacc, unreacc, rmainacc, unracc;

    /// <summary>
    /// Doubles every single quote so the value can sit inside a quoted SQL literal: O'Neil becomes
    /// O''Neil. A null passes through unchanged, and string concatenation then renders it as empty
    /// text.
    /// </summary>
    private static string EscapeSql(string value)
    {
        return value == null ? value : value.Replace("'", "''");
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Runs on every request, postbacks included, so the date editor keeps the same format
        // before any value is shown.
        Dateedit.EditFormatString = oconverter.GetDateFormat("Date");
        // The form is filled only on the first request, so values posted back by the user are not
        // overwritten with database values.
        if (!IsPostBack)
        {
            ShowForm();
            txtGroup.Attributes.Add("onkeyup", "CallAjax(this,'GroupHrchyCH',event)");
        }
        txtGroup.Focus();

        // Registered on every request so the client function CallServer(arg, context) exists after
        // postbacks too; results reach the client's ReceiveServerData through RaiseCallbackEvent
        // and GetCallbackResult.
        String cbReference = Page.ClientScript.GetCallbackEventReference(this, "arg", "ReceiveServerData", "context");
        String callbackScript = "function CallServer(arg, context)" + "{ " + cbReference + ";}";
        Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "CallServer", callbackScript, true);
    }

    #region custom callback

    /// <summary>
    /// DevExpress callback for the first sub-account combo; the parameter is the main account code
    /// sent by the client.
    /// </summary>
    protected void ddlrsubacc_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
    {
        FillSubAccount(e.Parameter);

    }

    /// <summary>
    /// Points the first select parameter of AccessDataSourceSubAcc at the account and rebinds
    /// ddlrsubacc. A null or empty account leaves the list as it was.
    /// </summary>
    protected void FillSubAccount(string account)
    {
        if (String.IsNullOrEmpty(account))
            return;
        // The same data source feeds ddlunrsubacc, so whichever fill runs last in a request
        // decides the parameter value.
        AccessDataSourceSubAcc.SelectParameters[0].DefaultValue = account;
        ddlrsubacc.DataBind();
    }

    protected void ddlunrsubacc_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
    {
        FillUnSubAccount(e.Parameter);
    }

    /// <summary>
    /// Same steps as FillSubAccount, but rebinds ddlunrsubacc.
    /// </summary>
    protected void FillUnSubAccount(string account)
    {
        if (String.IsNullOrEmpty(account))
            return;
        AccessDataSourceSubAcc.SelectParameters[0].DefaultValue = account;
        ddlunrsubacc.DataBind();
    }

    #endregion

    private void ShowForm()
    {

        // Any id other than "ADD" takes the edit path, including a missing id; then ID stays 0 and
        // the queries below ask for IPFTCharge_ID=0.
        if (Request.QueryString["id"] != "ADD")
        {

            string[,] segmentid;
            // Reads the first column of the first row for the user's segment; Session["usersegid"]
            // must be set, or ToString throws.
            segmentid = oDBEngine.GetFieldValue("tbl_master_companyexchange", "exch_segmentid", " exch_internalid='" + HttpContext.Current.Session["usersegid"].ToString() + "'", 1);
            // Both outcomes show td_fo and td_oldfo and hide td_old.
            if (segmentid[0, 0] == "FO" || segmentid[0, 0] == "CDX")
            {
                td_fo.Visible = true;
                td_oldfo.Visible = true;
                td_old.Visible = false;
            }
            else
            {
                td_fo.Visible = true;
                td_oldfo.Visible = true;
                td_old.Visible = false;
            };

            if (Request.QueryString["id"] != null)
            {
                // int.Parse throws on a non-numeric id. KeyVal is what btnSave_Click later reads
                // to choose between update and insert.
                ID = int.Parse(Request.QueryString["id"]);
                HttpContext.Current.Session["KeyVal"] = ID;
            };
            Dateedit.Enabled = false;

            string[,] charge;
            // Every branch runs the same twelve-column query, so the indexes below are fixed: 0
            // company, 1 segment, 2 DateFrom, 3 Rate, 4 STApplicable, 5 ApplicableFor, 6 and 7
            // GnAcCode and SbAcCode, 8 and 9 their ST pair, 10 ChargeGroupID, 11 RateOPT.
            if (segmentid[0, 0] == "FO" || segmentid[0, 0] == "CDX")
            {
                if (ID != 0)
                {
                    charge = oDBEngine.GetFieldValue("Config_IPFTCharge", "IPFTCharge_CompanyID,IPFTCharge_ExchangeSegmentID,IPFTCharge_DateFrom,IPFTCharge_Rate,IPFTCharge_STApplicable,IPFTCharge_ApplicableFor,IPFTCharge_GnAcCode,IPFTCharge_SbAcCode,IPFTCharge_GnAcCodeST,IPFTCharge_SbAcCodeST,IPFTCharge_ChargeGroupID,IPFTCharge_RateOPT", " IPFTCharge_ID=" + ID, 12);
                }
                else
                {
                    charge = oDBEngine.GetFieldValue("Config_IPFTCharge", "IPFTCharge_CompanyID,IPFTCharge_ExchangeSegmentID,IPFTCharge_DateFrom,IPFTCharge_Rate,IPFTCharge_STApplicable,IPFTCharge_ApplicableFor,IPFTCharge_GnAcCode,IPFTCharge_SbAcCode,IPFTCharge_GnAcCodeST,IPFTCharge_SbAcCodeST,IPFTCharge_ChargeGroupID,IPFTCharge_RateOPT", " IPFTCharge_ID=" + ID, 12);
                }
            }
            else
            {
                if (ID != 0)
                {
                    charge = oDBEngine.GetFieldValue("Config_IPFTCharge", "IPFTCharge_CompanyID,IPFTCharge_ExchangeSegmentID,IPFTCharge_DateFrom,IPFTCharge_Rate,IPFTCharge_STApplicable,IPFTCharge_ApplicableFor,IPFTCharge_GnAcCode,IPFTCharge_SbAcCode,IPFTCharge_GnAcCodeST,IPFTCharge_SbAcCodeST,IPFTCharge_ChargeGroupID,IPFTCharge_RateOPT", " IPFTCharge_ID=" + ID, 12);
                }
                else
                {
                    charge = oDBEngine.GetFieldValue("Config_IPFTCharge", "IPFTCharge_CompanyID,IPFTCharge_ExchangeSegmentID,IPFTCharge_DateFrom,IPFTCharge_Rate,IPFTCharge_STApplicable,IPFTCharge_ApplicableFor,IPFTCharge_GnAcCode,IPFTCharge_SbAcCode,IPFTCharge_GnAcCodeST,IPFTCharge_SbAcCodeST,IPFTCharge_ChargeGroupID,IPFTCharge_RateOPT", " IPFTCharge_ID=" + ID, 12);
                }
            };

            // Reads row 0 only, so the lookup must return at least one row for the given id.
            ddlcmpname.Value = charge[0, 0];
            ddlcmpname.ClientEnabled = false;
            ddlsegment.ClientEnabled = false;
            string otype;
            otype = charge[0, 1];
            // Any segment value other than "0" runs the client display() on load.
            if (otype != "0")
            {
                this.Page.ClientScript.RegisterStartupScript(typeof(Page), "script", "<script>display();</script>");
            }
            ddlsegment.Value = charge[0, 1];
            // An empty stored date leaves the editor blank instead of failing in
            // Convert.ToDateTime.
            if (charge[0, 2] != "")
            {
                Dateedit.Value = Convert.ToDateTime(charge[0, 2]);
            }
            else
            {
                Dateedit.Value = null;
            };
            txtrate.Text = charge[0, 3];
            txtrate1.Text = charge[0, 11];
            #region Taxapply
            // The tax flag picks which tax section the client shows; both scripts share the key
            // "js1", so only one is registered.
            ddltaxapp.Value = charge[0, 4];
            if (ddltaxapp.Text == "Yes")
            {
                this.Page.ClientScript.RegisterStartupScript(typeof(Page), "js1", "<script>displayt();</script>");
            }
            else
            {
                this.Page.ClientScript.RegisterStartupScript(typeof(Page), "js1", "<script>displaynott();</script>");
            }
            #endregion
            #region chargeapply
            cmbcharge.Value = charge[0, 5];
            // "None" hides the account section; otherwise the account layout depends on the tax
            // flag. Tax text other than Yes or No registers no script under "js".
            if (cmbcharge.Text == "None")
            {
                this.Page.ClientScript.RegisterStartupScript(typeof(Page), "js", "<script>displaynotaccount();</script>");
            }
            else if (cmbcharge.Text != "None" && ddltaxapp.Text == "Yes")
            {
                this.Page.ClientScript.RegisterStartupScript(typeof(Page), "js", "<script>displayaccount();</script>");
            }
            else if (cmbcharge.Text != "None" && ddltaxapp.Text == "No")
            {
                this.Page.ClientScript.RegisterStartupScript(typeof(Page), "js", "<script>displayaccount1();</script>");
            }
            #endregion
            #region accounts1
            ddlrmainacc.Value = charge[0, 6];
            ddlrsubacc.Value = charge[0, 7];
            // A sub-account of "0" means none. Otherwise the list is rebound for the stored main
            // account, whose Value must be non-null because ToString is called on it.
            if (charge[0, 7] != "0" && ddlrsubacc.Value != null)
            {
                this.Page.ClientScript.RegisterStartupScript(typeof(Page), "test", "<script>displaysubclient();</script>");
                this.FillSubAccount(ddlrmainacc.Value.ToString());
            }
            else
            {
                this.Page.ClientScript.RegisterStartupScript(typeof(Page), "test", "<script>displaysubclientnot();</script>");
            }
            #endregion

            #region accounts2
            ddlunracc.Value = charge[0, 8];
            ddlunrsubacc.Value = charge[0, 9];
            // Same rule for the tax account pair, rebinding ddlunrsubacc from ddlunracc.
            if (charge[0, 9] != "0" && ddlunrsubacc.Value != null)
            {
                this.FillUnSubAccount(ddlunracc.Value.ToString());
                this.Page.ClientScript.RegisterStartupScript(typeof(Page), "test1", "<script>displaytax();</script>");
            }
            else
            {
                this.Page.ClientScript.RegisterStartupScript(typeof(Page), "test1", "<script>displaytaxnot();</script>");
            }
            #endregion
            // A blank group clears the box. Otherwise the display text is built as Name[Code] from
            // Master_ChargeGroup with type '2', so name Equity and code E1 give "Equity[E1]". The
            // hidden box keeps the raw code that btnSave_Click saves.
            if (charge[0, 10].Trim() == "")
            {
                txtGroup.Text = "";
            }
            else
            {
                groupName = oDBEngine.GetFieldValue("Master_ChargeGroup", "(isnull(ChargeGroup_Name,''))+'[' + ChargeGroup_Code+']'" + "as d", "ChargeGroup_Type='2'" + "and ChargeGroup_Code='" + charge[0, 10] + "'", 1);
                txtGroup.Text = groupName[0, 0];
                txtGroup_hidden.Text = charge[0, 10];
            }
           
        }
        else
        {
            // Add path: the company comes from Session["LastCompany"], which must be set.
            ddlcmpname.Value = Session["LastCompany"].ToString();
            #region Session
            string[,] segmentName;
            segmentName = oDBEngine.GetFieldValue("tbl_master_segment", "seg_name", " seg_id='" + HttpContext.Current.Session["userlastsegment"].ToString() + "'", 1);
            string[,] segmentid;
            segmentid = oDBEngine.GetFieldValue("tbl_master_companyexchange", "exch_segmentid", " exch_internalid='" + HttpContext.Current.Session["usersegid"].ToString() + "'", 1);
            if (segmentid[0, 0] == "FO" || segmentid[0, 0] == "CDX")
            {
                td_fo.Visible = true;
                td_oldfo.Visible = true;
                td_old.Visible = false;
            }
            else
            {
                td_fo.Visible = true;
                td_oldfo.Visible = true;
                td_old.Visible = false;
            };

            // The segment name is copied unless the lookup returned "n".
            if (segmentName[0, 0] != "n")
            {
                ddlsegment.Text = segmentName[0, 0];
            };
            #endregion
            ddlcmpname.ClientEnabled = false;
            ddlsegment.ClientEnabled = false;
            // Inserts a placeholder item at index 0 of both account combos.
            ddlunracc.Items.Insert(0, new DevExpress.Web.ASPxEditors.ListEditItem("--Select --"));
            ddlunracc.Value = "--Select Account--";

            ddlrmainacc.Items.Insert(0, new DevExpress.Web.ASPxEditors.ListEditItem("--Select --"));
            ddlrmainacc.Value = "--Select Account--";
            #region accounts3
            // New charges default to tax not applicable, so displaynott is registered.
            ddltaxapp.Value = "No";
            if (ddltaxapp.Text == "Yes")
            {
                this.Page.ClientScript.RegisterStartupScript(typeof(Page), "js1", "<script>displayt();</script>");
            }
            else
            {
                this.Page.ClientScript.RegisterStartupScript(typeof(Page), "js1", "<script>displaynott();</script>");
            }
            #endregion
            #region accounts4
            cmbcharge.Value = "All";
            #endregion
            txtdate.Text = "";
            Dateedit.Value = DateTime.Today;
            txtrate.Text = "";
            txtrate1.Text = "";
            // Zero tells btnSave_Click to insert rather than update.
            HttpContext.Current.Session["KeyVal"] = 0;
        };
    }
    protected void btnSave_Click(object sender, EventArgs e)
    {
        // Session["userid"] must be set and numeric; otherwise the conversion throws and the save
        // stops before any database call.
        int CreateUser = Convert.ToInt32(HttpContext.Current.Session["userid"].ToString());
        createuser = HttpContext.Current.Session["userid"].ToString();
        // The modify user and modify date are filled only when editing an existing row; on insert
        // both stay empty.
        if (int.Parse(HttpContext.Current.Session["KeyVal"].ToString()) != 0)
        {
            lastmodifyuser = HttpContext.Current.Session["userid"].ToString();
        }
        else
        {
            lastmodifyuser = "";
        };

        if (int.Parse(HttpContext.Current.Session["KeyVal"].ToString()) != 0)
        {
            modifydate = oDBEngine.GetDate().ToString();
        }
        else
        {
            modifydate = "";
        };
        if (int.Parse(HttpContext.Current.Session["KeyVal"].ToString()) != 0)
        {
            segment = ddlsegment.SelectedItem.Value.ToString();

            // Text "0" or empty becomes "0"; any other text takes the selected item's value, so a
            // non-empty text needs a non-null SelectedItem.
            if (ddlrsubacc.Text == "0")
            {
                reacc = "0";
            }
            else if (ddlrsubacc.Text == "")
            {
                reacc = "0";
            }
            else
            {
                reacc = ddlrsubacc.SelectedItem.Value.ToString();
            }

            if (ddlunrsubacc.Text == "0")
            {
                unreacc = "0";
            }
            else if (ddlunrsubacc.Text == "")
            {
                unreacc = "0";
            }
            else
            {
                unreacc = ddlunrsubacc.SelectedItem.Value.ToString();
            }
            // An empty rate becomes 0. Convert.ToDecimal throws on non-numeric text, and this
            // update branch has no try, so such an exception propagates out of the handler.
            if (txtrate.Text == "")
            {
                taxrate = 0;
            }
            else
            {
                taxrate = Convert.ToDecimal(txtrate.Text);
            }
            if (txtrate1.Text == "")
            {
                taxrate1 = 0;
            }
            else
            {
                taxrate1 = Convert.ToDecimal(txtrate1.Text);
            }

            
            if (ddlrmainacc.Text == "0")
            {
                rmainacc = "0";
            }
            else if (ddlrmainacc.Text == "")
            {
                rmainacc = "0";
            }
            else
            {
                rmainacc = ddlrmainacc.SelectedItem.Value.ToString();
            }

            if (ddlunracc.Text == "0")
            {
                unracc = "0";
            }
            else if (ddlunracc.Text == "")
            {
                unracc = "0";
            }
            else
            {
                unracc = ddlunracc.SelectedItem.Value.ToString();
            }
            // The group follows the visible text: clearing it saves an empty group even if the
            // hidden box still holds a code.
            if (txtGroup.Text == "")
            {
                group = "";
            }
            else
            {
                group =txtGroup_hidden.Text;
            }
            string SqlQuery;
                // Builds the SET clause for the update. Text values are escaped and quoted, while
                // the two rates are appended unquoted, so a rate of 0.05 gives
                // IPFTCharge_Rate=0.05.
                SqlQuery = "IPFTCharge_CompanyID=" + "'" + EscapeSql(Convert.ToString(ddlcmpname.SelectedItem.Value)) + "'"
                    + ",IPFTCharge_ExchangeSegmentID=" + "'" + EscapeSql(segment) + "'"
                    + ",IPFTCharge_DateFrom=" + "'" + Dateedit.Value + "'"
                    + ",IPFTCharge_Rate=" + taxrate
                     + ",IPFTCharge_RateOPT=" + taxrate1
                    + ",IPFTCharge_ApplicableFor=" + "'" + EscapeSql(Convert.ToString(cmbcharge.SelectedItem.Value)) + "'"
                    + ",IPFTCharge_STApplicable=" + "'" + EscapeSql(Convert.ToString(ddltaxapp.SelectedItem.Value)) + "'"
                    + ",IPFTCharge_GnAcCode=" + "'" + EscapeSql(rmainacc) + "'"
                    + ",IPFTCharge_SbAcCode=" + "'" + EscapeSql(reacc) + "'"
                    + ",IPFTCharge_GnAcCodeST=" + "'" + EscapeSql(unracc) + "'"
                    + ",IPFTCharge_SbAcCodeST=" + "'" + EscapeSql(unreacc) + "'"

                    + ",IPFTCharge_ModifyUser=" + "'" + lastmodifyuser + "'"
                    + ",IPFTCharge_ModifyDateTime=" + "'" + modifydate + "'"
                   + ",IPFTCharge_ChargeGroupID=" + "'" + EscapeSql(group) + "'"
                   ;
                // Runs before SetFieldValue, so the log row keeps the values as they were before
                // this change, tagged with the literal status 'U'.
                oDBEngine.InsertDataFromAnotherTable("Config_IPFTCharge_Log(IPFTCharge_ID, IPFTCharge_CompanyID, IPFTCharge_ExchangeSegmentID, IPFTCharge_ChargeGroupID, IPFTCharge_DateFrom, IPFTCharge_DateTo, IPFTCharge_Rate, IPFTCharge_STApplicable, IPFTCharge_ApplicableFor, IPFTCharge_GnAcCode,IPFTCharge_SbAcCode,IPFTCharge_GnAcCodeST,IPFTCharge_SbAcCodeST,IPFTCharge_CreateUser,IPFTCharge_CreateDate,IPFTCharge_ModifyUser,IPFTCharge_ModifyDateTime,IPFTCharge_Status,IPFTCharge_RateOPT)",
                 "Config_IPFTCharge", "IPFTCharge_ID, IPFTCharge_CompanyID, IPFTCharge_ExchangeSegmentID, IPFTCharge_ChargeGroupID, IPFTCharge_DateFrom, IPFTCharge_DateTo, IPFTCharge_Rate, IPFTCharge_STApplicable, IPFTCharge_ApplicableFor, IPFTCharge_GnAcCode,IPFTCharge_SbAcCode,IPFTCharge_GnAcCodeST,IPFTCharge_SbAcCodeST,IPFTCharge_CreateUser,IPFTCharge_CreateDate,IPFTCharge_ModifyUser,IPFTCharge_ModifyDateTime,'U',IPFTCharge_RateOPT", " IPFTCharge_ID='" + HttpContext.Current.Session["KeyVal"].ToString() + "'");
                oDBEngine.SetFieldValue("Config_IPFTCharge", SqlQuery, " IPFTCharge_ID='" + HttpContext.Current.Session["KeyVal"].ToString() + "'");
        }
        else
        {
           
            // Any exception on the insert path shows an alert and returns, so the close script at
            // the end is not registered.
            try
            {
            string uFlage = "";

        DataTable DTTRAN = new DataTable();
        // Finds existing rows for the session segment, company and chosen charge group to detect a
        // repeated start date.
        DTTRAN = oDBEngine.GetDataTable("select IPFTCharge_DateFrom from Config_IPFTCharge where IPFTCharge_ExchangeSegmentID='" + Session["Usersegid"].ToString() + "' and IPFTCharge_CompanyID='" + Session["LastCompany"].ToString() + "' and IPFTCharge_ChargeGroupID='" + EscapeSql(txtGroup_hidden.Text) + "' ");
        for (int i = 0; i < DTTRAN.Rows.Count; i++)
        {
            // Dates are compared by their string forms. A match sets the flag, shows the client
            // ALERT and skips the insert; the method still reaches the close script at the end.
            if (DTTRAN.Rows[i]["IPFTCharge_DateFrom"].ToString() == Convert.ToString(Dateedit.Value))
            {
                uFlage = "checked";
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript21", "<script>ALERT('');</script>");
                break;
            }
        }
        if (uFlage !="checked")
        {
            // The creation date comes from oDBEngine.GetDate and is also kept in Session["cdate"].
            createdate = oDBEngine.GetDate().ToString();
            Session["cdate"] = createdate;

            string strConnectionString = ConfigurationSettings.AppSettings["DBConnectionDefault"];
            // The using block disposes the connection even if ExecuteNonQuery throws; the catch
            // below then reports the error.
            using (SqlConnection myConnection = new SqlConnection(strConnectionString))
            {
            myConnection.Open();
            SqlCommand myCommand = new SqlCommand("IPFTChargeInsert", myConnection);
            myCommand.CommandType = CommandType.StoredProcedure;

            // Each optional selection falls back to an empty string parameter when nothing is
            // chosen.
            if (ddlcmpname.SelectedItem != null)
            {
                myCommand.Parameters.AddWithValue("@IPFTCharge_CompanyID", ddlcmpname.SelectedItem.Value);
            }
            else
            {
                myCommand.Parameters.AddWithValue("@IPFTCharge_CompanyID","");
            }

            // Takes the segment from the selected item whenever the list has any items.
            if (ddlsegment.Items.Count != 0)
            {
                myCommand.Parameters.AddWithValue("@IPFTCharge_ExchangeSegmentID", ddlsegment.SelectedItem.Value);
            }
            else
            {
                myCommand.Parameters.AddWithValue("@IPFTCharge_ExchangeSegmentID", "");
            }


            if (Dateedit.Value != null)
                myCommand.Parameters.AddWithValue("@IPFTCharge_DateFrom", Dateedit.Value);
            else
                myCommand.Parameters.AddWithValue("@IPFTCharge_DateFrom", "");

            // cmbcharge must have a selection here, since SelectedItem is read without a null
            // check.
            myCommand.Parameters.AddWithValue("@IPFTCharge_ApplicableFor", cmbcharge.SelectedItem.Value);

            if (txtrate.Text != "")
            {
                myCommand.Parameters.AddWithValue("@IPFTCharge_Rate", Convert.ToDecimal(txtrate.Text));
            }
            else
            {
                myCommand.Parameters.AddWithValue("@IPFTCharge_Rate", Convert.ToDecimal("0"));
            }


            if (ddlrmainacc.SelectedItem != null)
            {
                myCommand.Parameters.AddWithValue("@IPFTCharge_GnAcCode", ddlrmainacc.SelectedItem.Value);
            }
            else
            {
                myCommand.Parameters.AddWithValue("@IPFTCharge_GnAcCode", "");
            }

            if (ddlunracc.SelectedItem != null)
            {
                myCommand.Parameters.AddWithValue("@IPFTCharge_GnAcCodeST", ddlunracc.SelectedItem.Value);
            }
            else
            {
                myCommand.Parameters.AddWithValue("@IPFTCharge_GnAcCodeST", "");
            }

            if (ddlrsubacc.SelectedItem != null)
            {
                myCommand.Parameters.AddWithValue("@IPFTCharge_SbAcCode", ddlrsubacc.SelectedItem.Value);
            }
            else
            {
                myCommand.Parameters.AddWithValue("@IPFTCharge_SbAcCode", "");
            }

            if (ddlunrsubacc.SelectedItem != null)
            {
                myCommand.Parameters.AddWithValue("@IPFTCharge_SbAcCodeST", ddlunrsubacc.SelectedItem.Value);
            }
            else
            {
                myCommand.Parameters.AddWithValue("@IPFTCharge_SbAcCodeST", "");
            }

            if (ddltaxapp.SelectedItem != null)
            {
                myCommand.Parameters.AddWithValue("@IPFTCharge_STApplicable", ddltaxapp.SelectedItem.Value);
            }
            else
            {
                myCommand.Parameters.AddWithValue("@IPFTCharge_STApplicable", "");
            }

            // createuser was set at the top of this handler; lastmodifyuser is an empty string on
            // this path.
            myCommand.Parameters.AddWithValue("@IPFTCharge_CreateUser", createuser);
            myCommand.Parameters.AddWithValue("@IPFTCharge_CreateDate", createdate);
            myCommand.Parameters.AddWithValue("@IPFTCharge_ModifyUser", lastmodifyuser);

            if (txtGroup_hidden.Text != "")
            {
                myCommand.Parameters.AddWithValue("@IPFTCharge_ChargeGroupID", txtGroup_hidden.Text);
            }
            else
            {
                myCommand.Parameters.AddWithValue("@IPFTCharge_ChargeGroupID", "");
            }

            if (txtrate1.Text != "")
            {
                myCommand.Parameters.AddWithValue("@IPFTCharge_OptRate", Convert.ToDecimal(txtrate1.Text));
            }
            else
            {
                myCommand.Parameters.AddWithValue("@IPFTCharge_OptRate", Convert.ToDecimal("0"));
            }

            myCommand.ExecuteNonQuery();
            myConnection.Close();
            }
            }
        }
        catch (Exception ex)
        {
            // The message is JavaScript-encoded so quotes or line breaks in it cannot break the
            // alert string.
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript3", "<script>alert('Not saved: " + HttpUtility.JavaScriptStringEncode(ex.Message) + "');</script>");
            return;
        }

        }
        // Reached after an update, an insert, or a skipped duplicate; it closes the parent
        // editwin.
        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript2", "<script>parent.editwin.close();</script>");
    }

    /// <summary>
    /// The argument has the form Command~value and needs at least two parts, or the index [1]
    /// throws. For "AccRel~1001", account 1001 is looked up, and a SubLedgerType of Custom gives
    /// the reply "AccRel~Y"; any other type gives "AccRel~N". Each command also stores the value in
    /// Session["Key"].
    /// </summary>
    void ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
    {
        string[] split_array;
        split_array = eventArgument.Split('~');
        if (split_array[0] == "AccRel")
        {
            Session["Key"] = split_array[1];
            DT = oDBEngine.GetDataTable(" Master_MainAccount ", "MainAccount_SubLedgerType", " MainAccount_AccountCode='" + EscapeSql(split_array[1]) + "'");
            if (DT.Rows.Count > 0)
            {
                if (DT.Rows[0]["MainAccount_SubLedgerType"].ToString() == "Custom")
                {
                    data = "AccRel" + '~' + "Y";
                }
                else
                {
                    data = "AccRel" + '~' + "N";
                }
            }
        }
        // Same lookup as AccRel, answered with the AccUnRel prefix for the tax account combo.
        if (split_array[0] == "AccUnRel")
        {
            Session["Key"] = split_array[1];
            DT = oDBEngine.GetDataTable(" Master_MainAccount ", "MainAccount_SubLedgerType", " MainAccount_AccountCode='" + EscapeSql(split_array[1]) + "'");
            if (DT.Rows.Count > 0)
            {
                if (DT.Rows[0]["MainAccount_SubLedgerType"].ToString() == "Custom")
                {
                    data = "AccUnRel" + '~' + "Y";
                }
                else
                {
                    data = "AccUnRel" + '~' + "N";
                }
            }
        }
        // Replies Y when the company has any row in tbl_master_companyExchange and N otherwise, so
        // this branch always sets a reply.
        if (split_array[0] == "Segment")
        {
            Session["Key"] = split_array[1];
            DT = oDBEngine.GetDataTable("tbl_master_companyExchange", "exch_segmentId", " exch_compId='" + EscapeSql(split_array[1]) + "'");
            if (DT.Rows.Count > 0)
            {
                data = "Segment" + '~' + "Y";
            }
            else
            {
                data = "Segment" + '~' + "N";
            }
        }

    }

    /// <summary>
    /// Returns whatever RaiseCallbackEvent left in data, null included.
    /// </summary>
    string System.Web.UI.ICallbackEventHandler.GetCallbackResult()
    {
        return data;
    }
}
