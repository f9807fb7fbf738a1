/*
 * Serves a DevExpress equity grid page. It runs the client SignOff script when the session has no
 * userid, turns on the filter row from a button or a grid callback, clears the filter on an "All"
 * callback, and writes the grid to the response in the format picked in cmbExport.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DevExpress.Web.ASPxGridView;


public partial class management_frmProductEquity : System.Web.UI.Page
{

    protected void Page_Load(object sender, EventArgs e)
    {
        if (HttpContext.Current.Session["userid"] == null)
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");

        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "heightL", "<script>height();</script>");

    }
    protected void btnSearch(object sender, EventArgs e)
    {
        this.gridEquity.Settings.ShowFilterRow = true;
    }

    protected void cmbExport_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Values 1 to 4 pick PDF, XLS, RTF or CSV, and any other number does nothing; non-numeric
        // text makes int.Parse throw.
        switch (int.Parse(cmbExport.SelectedItem.Value.ToString()))
        {
            case 1:
                this.exporter.WritePdfToResponse();
                break;
            case 2:
                this.exporter.WriteXlsToResponse();
                break;
            case 3:
                this.exporter.WriteRtfToResponse();
                break;
            case 4:
                this.exporter.WriteCsvToResponse();
                break;
        }
    }
    protected void gridEquity_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
    {
        // The two checks are independent: "s" shows the filter row, "All" removes every filter,
        // and other parameters are ignored.
        if (e.Parameters == "s")
        {
            gridEquity.Settings.ShowFilterRow = true;
        }
        if (e.Parameters == "All")
        {
            gridEquity.FilterExpression = string.Empty;
        }
    }
}
