<%-- Stand-in for the back office's sign-in, which is not part of this code: it only puts into the session
     the values that the pages read, then goes back to the page that sent the user. --%>
<%@ Page Language="C#" %>
<script runat="server">
    static readonly string[] Keys = { "userid", "LastCompany", "usersegid", "userlastsegment", "LastFinYear", "ExchangeSegmentID" };

    protected void btnSignIn_Click(object sender, EventArgs e)
    {
        foreach (string key in Keys)
            Session[key] = Request.Form[key];
        Response.Redirect(Request.QueryString["ReturnUrl"] ?? "frmProductEquity.aspx");
    }
</script>
<html>
<head><title>Sign in</title></head>
<body>
    <form id="form1" runat="server">
        <table>
            <tr><td>User id</td><td><input name="userid" value="1" /></td></tr>
            <tr><td>Company</td><td><input name="LastCompany" value="COR0000001" /></td></tr>
            <tr><td>Exchange segment (exch_internalid)</td><td><input name="usersegid" value="1" /></td></tr>
            <tr><td>Segment (seg_id)</td><td><input name="userlastsegment" value="1" /></td></tr>
            <tr><td>Financial year</td><td><input name="LastFinYear" value="2026-2027" /></td></tr>
            <tr><td>Exchange segment id</td><td><input name="ExchangeSegmentID" value="1" /></td></tr>
        </table>
        <asp:Button ID="btnSignIn" runat="server" Text="Sign in" OnClick="btnSignIn_Click" />
    </form>
</body>
</html>
