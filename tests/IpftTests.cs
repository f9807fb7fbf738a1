/*
 * Checks the IPFT charge page end to end. Add fills the add form as a user would, including the
 * sub-account list that the combo's callback brings. The facts then read Config_IPFTCharge and its
 * log directly from PostgreSQL through Scalar to confirm saves, the refusal of a second charge for
 * the same group and date, edits, the account callbacks and the group lookup.
 */
using Npgsql;
using Xunit;

public class IpftTests
{
    static object Scalar(string sql, params object[] values)
    {
        using NpgsqlConnection cnn = new NpgsqlConnection(Environment.GetEnvironmentVariable("PG_CONNECTION"));
        cnn.Open();
        NpgsqlCommand cmd = new NpgsqlCommand(sql, cnn);
        for (int i = 0; i < values.Length; i++)
            cmd.Parameters.AddWithValue("p" + i, values[i]);
        return cmd.ExecuteScalar();
    }

    // Adds a charge as a user does: the account SYSTM00001 ('Custom') with its sub-account SUB002 brought by the
    // combo's callback, and the service tax account SYSTM00002; returns the newest id of the group.
    static int Add(Site user, string group, string date, string rate, string subAccount = "SUB002")
    {
        user.Open("IPFT.aspx?id=ADD");
        // The callback's second '|' part is the item list, which is posted back as ddlrsubacc$I.
        // The server-side combo rebuilds its items from it before matching the posted value, so
        // without it SUB002 would match no item.
        string subAccounts = user.Callback("ddlrsubacc", "SYSTM00001").Split('|')[1];
        user.Post("Dateedit", date, "txtrate", rate, "txtrate1", "0.75", "ddltaxapp$V", "Yes",
            "ddlrmainacc$V", "SYSTM00001", "ddlrsubacc$I", subAccounts, "ddlrsubacc$V", subAccount,
            "ddlunracc$V", "SYSTM00002", "txtGroup", group, "txtGroup_hidden", group, "btnSave", "Save");
        return (int)Scalar("select max(IPFTCharge_ID) from Config_IPFTCharge where IPFTCharge_ChargeGroupID = @p0", group);
    }

    [Fact]
    public void AddSavesChargeAndRefusesSameGroupAndDate()
    {
        Site user = Site.SignedIn();
        int id = Add(user, "G1", "01-04-2026", "1.5");
        Assert.Contains("value=\"Retail[G1]\"", user.Open("IPFT.aspx?id=" + id));

        Add(user, "G1", "01-04-2026", "2");
        Assert.Contains("<script>ALERT('');</script>", user.Html);
        // The page reads dates as dd-MM-yyyy, so "01-04-2026" is stored as 1 April 2026, and only
        // the first charge for G1 on that date exists.
        Assert.Equal(1L, Scalar("select count(*) from Config_IPFTCharge where IPFTCharge_ChargeGroupID = @p0 and IPFTCharge_DateFrom = @p1",
            "G1", new DateTime(2026, 4, 1)));
    }

    [Fact]
    public void AddSavesWithoutChosenSubAccountAndReportsAFailure()
    {
        Site user = Site.SignedIn();
        int id = Add(user, "G2", "01-07-2026", "1.5", "");
        // With no sub-account chosen, the charge is still saved, with an empty sub-account code.
        Assert.Equal("", Scalar("select IPFTCharge_SbAcCode from Config_IPFTCharge where IPFTCharge_ID = @p0", id));

        // A rate of "1.5%" is not saved; the page reports why and does not close the edit window.
        Add(user, "G2", "01-08-2026", "1.5%");
        Assert.Contains("<script>alert('Not saved: ", user.Html);
        Assert.DoesNotContain("parent.editwin.close()", user.Html);
    }

    [Fact]
    public void OpenShowsTheSavedValues()
    {
        Site user = Site.SignedIn();
        string html = user.Open("IPFT.aspx?id=" + Add(user, "G2", "01-05-2026", "2.25"));
        // In edit mode the date is shown back as dd-MM-yyyy and locked, and the rates are shown
        // with four decimals: 2.25 becomes 2.2500.
        Assert.Contains("value=\"01-05-2026\" name=\"Dateedit\" disabled=\"disabled\"", html);
        Assert.Contains("value=\"2.2500\" name=\"txtrate\"", html);
        Assert.Contains("value=\"0.7500\" name=\"txtrate1\"", html);
        Assert.Contains("value=\"Institutional[G2]\"", html);
        Assert.Contains("<option value=\"Yes\" selected=\"selected\">", html);
        Assert.Contains("<option value=\"SYSTM00001\" selected=\"selected\">", html);
        Assert.Contains("<option value=\"SUB002\" selected=\"selected\">", html);
        Assert.Contains("<option value=\"SYSTM00002\" selected=\"selected\">", html);
        Assert.Contains("<script>displaysubclient();</script>", html);
        Assert.Contains("<script>displayt();</script>", html);
    }

    [Fact]
    public void EditUpdatesTheRowAndLogsTheOldOne()
    {
        Site user = Site.SignedIn();
        int id = Add(user, "G1", "01-06-2026", "1.5");
        user.Open("IPFT.aspx?id=" + id);
        user.Post("txtrate", "3", "btnSave", "Save");
        Assert.Equal(3m, Scalar("select IPFTCharge_Rate from Config_IPFTCharge where IPFTCharge_ID = @p0", id));
        Assert.Equal("SUB002", Scalar("select IPFTCharge_SbAcCode from Config_IPFTCharge where IPFTCharge_ID = @p0", id));
        // The log keeps the row as it was before the edit: rate 1.5, status 'U'.
        Assert.Equal(1.5m, Scalar("select IPFTCharge_Rate from Config_IPFTCharge_Log where IPFTCharge_ID = @p0 and IPFTCharge_Status = 'U'", id));
    }

    [Fact]
    public void AccountCallbacksAnswerAndListSubAccounts()
    {
        Site user = Site.SignedIn();
        user.Open("IPFT.aspx?id=ADD");
        Assert.EndsWith("AccRel~Y", user.Callback("__Page", "AccRel~SYSTM00001"));
        Assert.EndsWith("AccUnRel~N", user.Callback("__Page", "AccUnRel~SYSTM00002"));
        Assert.EndsWith("Segment~Y", user.Callback("__Page", "Segment~COR0000001"));
        // The combo callback answers with the selected index followed by text and value pairs, so
        // SUB002 is the item shown as "BSE IPFT".
        Assert.EndsWith("\"NSE IPFT\",\"SUB001\",\"BSE IPFT\",\"SUB002\"]", user.Callback("ddlunrsubacc", "SYSTM00001"));
    }

    [Fact]
    public void GroupLookupOffersChargeGroupsOfTypeTwo()
    {
        Site user = new Site();
        // The lookup answers one "value|text" line per match; "Inst" finds only G2.
        Assert.Equal("G2|Institutional[G2]\n", user.Open("Lookup.ashx?kind=GroupHrchyCH&q=Inst"));
        Assert.DoesNotContain("Brokerage", user.Open("Lookup.ashx?kind=GroupHrchyCH&q=r"));
    }
}
