/*
 * Drives the corporate-action adjustment page through Site. Show fills in the type, product, old
 * ISIN, account and two rates and presses Show; Generate ticks every delivery checkbox in the
 * shown grid and presses Generate. The facts check the listed holdings, the alert shown once an
 * action is generated, and that Delete makes the holders list again.
 */
using System.Text.RegularExpressions;
using Xunit;

public class CorporateActionTests
{
    // Holdings in db/1_tables.sql: P001 in OWN001, CL0001 100 and CL0002 75 - 20; P002, CL0003 40.
    static Site Show(string type, string product, string isin, string rate1, string rate2)
    {
        Site user = Site.SignedIn();
        user.Open("frmCorporateAcAdjustment.aspx");
        user.Post("ddltype", type, "txtScrip_hidden", product, "txtOldISIN_hidden", isin,
            "txtNewISIN_hidden", "INE999Z01011", "txtSelectedAccount_hidden", "OWN001",
            "txtRate1", rate1, "txtRate2", rate2, "btnShow", "Show");
        return user;
    }

    static string Generate(Site user)
    {
        List<string> ticks = new List<string>();
        // A checked checkbox without a value attribute posts "on", so each matched name is paired
        // with that value.
        foreach (Match m in Regex.Matches(user.Html, @"name=""(grdCorporateAction\$\w+\$ChkDelivery)"""))
            ticks.AddRange(new[] { m.Groups[1].Value, "on" });
        Assert.NotEmpty(ticks);
        ticks.AddRange(new[] { "btnGenerate", "Generate" });
        return user.Post(ticks.ToArray());
    }

    [Fact]
    public void ShowListsHoldersForSplitAndTotalsForBonus()
    {
        string split = Show("S", "P001", "INE009A01021", "1", "2").Html;
        Assert.Contains("Display(1);", split);
        // With rates 1 and 2, a split doubles each holding: CL0001 100 gives 200, and CL0002 holds
        // 75 - 20 = 55, giving 110.
        Assert.Matches(@">CL0001<[\s\S]*>100\.0000<[\s\S]*<td>200</td>", split);
        Assert.Matches(@">CL0002<[\s\S]*>55\.0000<[\s\S]*<td>110</td>", split);
        Assert.DoesNotContain("txtAdj", split);

        string bonus = Show("B", "P001", "INE009A01021", "2", "1").Html;
        // A 2-for-1 bonus halves each holding and drops fractions: 100 gives 50, 55 gives 27, and
        // the 155 total gives 77.
        Assert.Matches(@"value=""50""[\s\S]*value=""27""[\s\S]*>0\.5000<", bonus);
        Assert.Matches(@"<td[^>]*>Total</td><td[^>]*>155\.0000</td>[\s\S]*>77<", bonus);
        Assert.Contains("Display(2);", Show("B", "P003", "INE002A01018", "2", "1").Html);
    }

    [Fact]
    public void GenerateWritesBonusAfterWhichShowAlerts()
    {
        Site user = Show("B", "P002", "INE467B01029", "1", "1");
        Assert.Contains("Processing Successfully", Generate(user));
        Assert.Contains("AlertMessage();", user.Post("btnShow", "Show"));
    }

    [Fact]
    public void DeleteRemovesSplitAfterWhichShowListsAgain()
    {
        Site user = Show("S", "P001", "INE009A01021", "1", "5");
        Generate(user);
        Assert.Contains("AlertMessage();", user.Post("btnShow", "Show"));
        user.Post("Button1", "Delete");
        string shown = user.Post("btnShow", "Show");
        Assert.DoesNotContain("AlertMessage();", shown);
        // Rate 5 turns CL0001's 100 into 500, listed again once the generated split is deleted.
        Assert.Matches(@">CL0001<[\s\S]*<td>500</td>", shown);
    }
}
