/*
 * Checks that the equity page emits a SignOff script without a session, and that signing in lands
 * there without it.
 */
using Xunit;

public class SignInTests
{
    [Fact]
    public void PageWithoutSessionSignsOffUntilSignedIn()
    {
        Site visitor = new Site();
        Assert.Contains("<script>SignOff();</script>", visitor.Open("frmProductEquity.aspx"));

        Site user = Site.SignedIn();
        Assert.EndsWith("frmProductEquity.aspx", user.Url.AbsolutePath);
        Assert.DoesNotContain("<script>SignOff();</script>", user.Open("frmProductEquity.aspx"));
    }
}
