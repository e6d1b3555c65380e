/*
 * Runs the site for the tests and drives its pages. Site runs start.sh through bash with a new
 * database path, polls c_campaign.aspx until it answers with success, and on Dispose kills the
 * process tree and deletes the file. Browser keeps the HTML that its page last returned and builds
 * each post from it. A Post therefore always follows the constructor's GET or an earlier Post on
 * the same page, and all Browsers share one static HttpClient.
 */
using System.Diagnostics;
using System.Net;
using System.Text.RegularExpressions;

// Starts the site with the README's start command on a new database, and stops it after the tests.
public sealed class Site : IDisposable
{
    public const string Url = "http://127.0.0.1:8080/";
    readonly Process process;
    /// <summary>
    /// The Guid gives each fixture a path of its own, which Dispose deletes.
    /// </summary>
    readonly string database = Path.Combine(Path.GetTempPath(), "site-tests-" + Guid.NewGuid() + ".db");

    public Site()
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "start.sh"))) root = Path.GetDirectoryName(root);
        process = Process.Start(new ProcessStartInfo("bash", ["start.sh", database]) { WorkingDirectory = root });
        using var http = new HttpClient();
        // Tries once a second for up to five minutes. A refused connection surfaces from Result as
        // an AggregateException and only means the site is not up yet. A process that has exited
        // stops the wait at once.
        for (var until = DateTime.Now.AddMinutes(5); ; Thread.Sleep(1000))
        {
            try
            {
                if (http.GetAsync(Url + "c_campaign.aspx").Result.IsSuccessStatusCode) break;
            }
            catch (AggregateException) { }
            if (process.HasExited || DateTime.Now > until) throw new TimeoutException("the site did not start");
        }
    }

    public void Dispose()
    {
        // Kills the whole tree, so the processes that bash started end as well.
        process.Kill(true);
        process.WaitForExit();
        File.Delete(database);
    }
}

// One page in a browser: it keeps what the page last showed and posts the form back as a
// browser does, with the hidden fields, the text boxes and each list's selection.
public class Browser
{
    static readonly HttpClient http = new();
    readonly string url;
    public string Html { get; private set; }

    public Browser(string page)
    {
        url = Site.Url + page;
        Html = Check(http.GetAsync(url).Result);
    }

    public string Post(Dictionary<string, string> values, string button = null, string eventTarget = null, (string name, byte[] data) file = default)
    {
        var fields = new Dictionary<string, string>();
        foreach (Match input in Regex.Matches(Html, "<input ([^>]*)>"))
        {
            string type = Attribute(input.Value, "type"), name = Attribute(input.Value, "name");
            // Checkboxes, buttons and unchecked radios are not sent, as in a browser. An input
            // without a value sends "".
            if (type is "hidden" or "text" or "password" || (type == "radio" && input.Value.Contains("checked")))
                fields[name] = Attribute(input.Value, "value") ?? "";
        }
        foreach (Match select in Regex.Matches(Html, "<select ([^>]*)>(.*?)</select>", RegexOptions.Singleline))
        {
            var options = Regex.Matches(select.Groups[2].Value, "<option ([^>]*)>");
            // A drop-down with no selected option sends its first option, but a list with a size
            // attribute sends nothing, as browsers do.
            var chosen = options.FirstOrDefault(o => o.Value.Contains("selected")) ?? (select.Groups[1].Value.Contains("size=") ? null : options.FirstOrDefault());
            if (chosen != null) fields[Attribute(select.Value, "name")] = Attribute(chosen.Value, "value");
        }
        // Caller values win over the scraped ones. The named button gets a value so the page sees
        // it pressed, and __EVENTTARGET is always sent, empty when no list changed.
        foreach (var value in values) fields[value.Key] = value.Value;
        if (button != null) fields[button] = "x";
        fields["__EVENTTARGET"] = eventTarget ?? "";
        var form = new MultipartFormDataContent();
        foreach (var field in fields) form.Add(new StringContent(field.Value), field.Key);
        if (file.name != null) form.Add(new ByteArrayContent(file.data), "FileUpload1", file.name);
        return Html = Check(http.PostAsync(url, form).Result);
    }

    public List<string> Options(string list) =>
        Regex.Matches(List(list), "<option [^>]*>([^<]*)</option>")
            .Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)).ToList();

    public string Value(string list, string text) =>
        Regex.Match(List(list), "<option [^>]*?value=\"([^\"]*)\"[^>]*>" + Regex.Escape(WebUtility.HtmlEncode(text)) + "</option>").Groups[1].Value;

    /// <summary>
    /// Takes the first select whose name attribute comes right after "&lt;select ". A list that
    /// isn't found gives "", so Options returns an empty list.
    /// </summary>
    string List(string list) => Regex.Match(Html, "<select name=\"" + list + "\".*?</select>", RegexOptions.Singleline).Value;

    static string Attribute(string tag, string name)
    {
        // The word boundary keeps "name" from matching inside an attribute such as "rename".
        var m = Regex.Match(tag, "\\b" + name + "=\"([^\"]*)\"");
        return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
    }

    static string Check(HttpResponseMessage response)
    {
        string html = response.Content.ReadAsStringAsync().Result;
        // On a failed status, the response body becomes the failure message.
        Assert.True(response.IsSuccessStatusCode, html);
        return html;
    }
}
