/*
 * Drives the equity product page through signed-in Site sessions and checks its grid, its filter
 * row and its exports. Each test signs in afresh, so no filter state carries between tests.
 * Exported PDF and Excel files are read back as text before their symbols are checked.
 */
using NPOI.HSSF.UserModel;
using UglyToad.PdfPig;
using Xunit;

public class ProductEquityTests
{
    /// <summary>
    /// A symbol counts as listed only when it fills a whole cell, as in &lt;td&gt;TCS&lt;/td&gt;.
    /// </summary>
    static readonly string[] Symbols = { "INFY", "TCS", "RELIANCE", "SBIN" };

    [Fact]
    public void GridListsTheProducts()
    {
        string html = Site.SignedIn().Open("frmProductEquity.aspx");
        foreach (string symbol in Symbols)
            Assert.Contains("<td>" + symbol + "</td>", html);
    }

    [Fact]
    public void SearchShowsFilterRowThatFiltersUntilAll()
    {
        Site user = Site.SignedIn();
        user.Open("frmProductEquity.aspx");
        // The filter field is absent until the search button is posted, so the grid first renders
        // without its filter row.
        Assert.DoesNotContain("gridEquity$F1", user.Html);
        Assert.Contains("name=\"gridEquity$F1\"", user.Post("btnSearchFilter", "Search"));

        user.Post("gridEquity$F1", "TCS", "__EVENTTARGET", "gridEquity");
        Assert.Contains("<td>TCS</td>", user.Html);
        Assert.DoesNotContain("<td>INFY</td>", user.Html);

        // Posting the grid as event target with argument All clears the filter and brings every
        // symbol back.
        user.Post("__EVENTTARGET", "gridEquity", "__EVENTARGUMENT", "All");
        foreach (string symbol in Symbols)
            Assert.Contains("<td>" + symbol + "</td>", user.Html);
    }

    [Fact]
    public void ExportsTheFilteredRowsInEachFormat()
    {
        Site user = Site.SignedIn();
        user.Open("frmProductEquity.aspx");
        user.Post("btnSearchFilter", "Search");
        user.Post("gridEquity$F0", "P00", "gridEquity$F1", "S", "__EVENTTARGET", "gridEquity");
        string[] types = { "application/pdf", "application/vnd.ms-excel", "application/rtf", "text/csv" };
        // Export choices 1 to 4 line up with types[i - 1]; for example, choice 2 must come back as
        // application/vnd.ms-excel.
        for (int i = 1; i <= 4; i++)
        {
            HttpResponseMessage response = user.Send("cmbExport$V", i.ToString(), "__EVENTTARGET", "cmbExport");
            Assert.Equal(types[i - 1], response.Content.Headers.ContentType.MediaType);
            Assert.StartsWith("attachment", response.Content.Headers.ContentDisposition.ToString());
            byte[] data = response.Content.ReadAsByteArrayAsync().Result;
            string text = System.Text.Encoding.UTF8.GetString(data);
            if (i == 1)
                text = string.Join("\n", PdfDocument.Open(data).GetPages().Select(p => p.Text));
            if (i == 2)
            {
                NPOI.SS.UserModel.ISheet sheet = new HSSFWorkbook(new MemoryStream(data)).GetSheetAt(0);
                // Reads column 1 of every row, header row included, so both the heading Symbol and
                // the filtered symbols end up in text.
                text = string.Join("\n", Enumerable.Range(0, sheet.LastRowNum + 1).Select(r => sheet.GetRow(r).GetCell(1).StringCellValue));
            }
            Assert.Contains("Symbol", text);
            Assert.Contains("TCS", text);
            Assert.Contains("SBIN", text);
            Assert.DoesNotContain("INFY", text);
        }
    }
}
