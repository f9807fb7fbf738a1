/*
 * Acts as a browser for the tests. One HttpClient with a cookie container carries the session.
 * Open and Post record the final URL and HTML, and each Send rebuilds the form from that HTML and
 * posts it back to that URL. A page must therefore be opened before posting.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A visitor of the running site (SITE_URL): keeps its session cookie, reads the form fields of the
/// page it is on and posts them back as a Web Forms postback.</summary>
public class Site
{
    /// <summary>
    /// The cookie container stores the cookies the site sets and returns them, keeping one session
    /// per Site.
    /// </summary>
    readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() })
    {
        BaseAddress = new Uri(Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8080/"),
        Timeout = TimeSpan.FromMinutes(3)
    };
    public Uri Url;
    public string Html;

    public static Site SignedIn()
    {
        Site site = new Site();
        site.Open("SignIn.aspx");
        site.Post("btnSignIn", "Sign in");
        return site;
    }

    public string Open(string url)
    {
        return Read(client.GetAsync(url).Result);
    }

    /// <summary>Posts the page's form with the given name/value pairs changed.</summary>
    public string Post(params string[] changes)
    {
        return Read(Send(changes));
    }

    public HttpResponseMessage Send(params string[] changes)
    {
        // Changes come as name/value pairs: Send("a", "1", "b", "2") sets a to 1 and b to 2,
        // overriding or adding to the scraped fields.
        Dictionary<string, string> fields = Fields();
        for (int i = 0; i < changes.Length; i += 2)
            fields[changes[i]] = changes[i + 1];
        return client.PostAsync(Url, new FormUrlEncodedContent(fields)).Result;
    }

    /// <summary>A client callback of the page's control (WebForm_DoCallback), answered as "0|result".</summary>
    public string Callback(string control, string argument)
    {
        return Send("__CALLBACKID", control, "__CALLBACKPARAM", argument).Content.ReadAsStringAsync().Result;
    }

    string Read(HttpResponseMessage response)
    {
        // This is the URI of the final request, so after a redirect Url is the page landed on,
        // which later posts target.
        Url = response.RequestMessage.RequestUri;
        return Html = response.Content.ReadAsStringAsync().Result;
    }

    /// <summary>What a browser would post: inputs, ticked boxes, the selected option of each select.</summary>
    public Dictionary<string, string> Fields()
    {
        // Both event fields start empty so every post sends them; hidden inputs of the same name
        // on the page overwrite them.
        Dictionary<string, string> fields = new Dictionary<string, string> { ["__EVENTTARGET"] = "", ["__EVENTARGUMENT"] = "" };
        // Group 3 is the text after a tag up to the next field tag or </form>, which holds a
        // select's options or a textarea's content.
        foreach (Match m in Regex.Matches(Html, @"<(input|select|textarea)\b([^>]*)>(.*?)(?=<input|<select|<textarea|</form)", RegexOptions.Singleline))
        {
            Dictionary<string, string> a = Attributes(m.Groups[2].Value);
            if (!a.ContainsKey("name") || a.ContainsKey("disabled"))
                continue;
            string type = a.GetValueOrDefault("type", "text");
            if (type == "submit" || (type is "checkbox" or "radio" && !a.ContainsKey("checked")))
                continue;
            // Unticked boxes were skipped above; a ticked checkbox without a value posts on.
            string value = a.GetValueOrDefault("value", type == "checkbox" ? "on" : "");
            if (m.Groups[1].Value == "select")
            {
                Match selected = Regex.Match(m.Groups[3].Value, @"<option\b([^>]*selected[^>]*)>");
                // A select with no option marked selected is left out rather than defaulting to
                // its first option.
                if (!selected.Success)
                    continue;
                value = Attributes(selected.Groups[1].Value)["value"];
            }
            else if (m.Groups[1].Value == "textarea")
                value = WebUtility.HtmlDecode(m.Groups[3].Value.Split("</textarea>")[0]);
            fields[a["name"]] = value;
        }
        return fields;
    }

    static Dictionary<string, string> Attributes(string tag)
    {
        Dictionary<string, string> a = new Dictionary<string, string>();
        // Only double-quoted values are read, and a bare attribute maps to an empty string; for
        // example, type="radio" checked gives type radio and checked empty.
        foreach (Match m in Regex.Matches(tag, @"([\w-]+)(?:=""([^""]*)"")?"))
            a[m.Groups[1].Value.ToLower()] = WebUtility.HtmlDecode(m.Groups[2].Value);
        return a;
    }
}
