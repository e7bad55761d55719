// Stand-in for the remote issue service (the maker's, in front of Redmine) that RemoteIssueCreator talks
// to; see README.md. It answers what src/IssueManager/RemoteIssueManager.cs sends and reads. Users and their
// passwords come from users.json; issues live in memory while it runs; received files are saved in the
// folder that the setting AttachmentsFolder names (by default one under the temp folder).
using System.Net;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Http.Features;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.ConfigureKestrel(options => options.Limits.MaxRequestBodySize = null);
builder.Services.Configure<FormOptions>(options => options.MultipartBodyLengthLimit = long.MaxValue);
builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

var users = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "users.json")),
    new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip })!;
var attachments_folder = app.Configuration["AttachmentsFolder"] ?? Path.Combine(Path.GetTempPath(), "IssueService");
var issues = new List<Issue>();

// Reads the form and the login of its "authentication" field: null when the user or password is unknown.
async Task<(IFormCollection Form, string? Login)> ReadForm(HttpRequest request)
{
    var form = await request.ReadFormAsync();
    var authentication = JsonSerializer.Deserialize<Authentication>(form["authentication"].ToString());
    var known = authentication?.Login != null && users.TryGetValue(authentication.Login, out var password) && password == authentication.Password;
    return (form, known ? authentication!.Login : null);
}

app.MapPost("/Authentication", async (HttpRequest request) =>
    Results.Json((await ReadForm(request)).Login != null ? "Authentication successful" : "Authentication failed"));

app.MapPost("/ActiveIssues", async (HttpRequest request) =>
{
    var login = (await ReadForm(request)).Login;
    if (login == null)
        return Results.Unauthorized();
    lock (issues)
        return Results.Json(issues.Where(x => x.Login == login)
            .Select(x => new { x.Id, x.Title, x.Status, UriToIssue = $"{request.Scheme}://{request.Host}/issues/{x.Id}" }).ToList());
});

// Id null: a new issue of the user; else a comment on the user's issue Id. The file parts are its attachments.
app.MapPost("/WriteNewIssue", async (HttpRequest request) =>
{
    var (form, login) = await ReadForm(request);
    if (login == null)
        return Results.Unauthorized();
    var message = JsonSerializer.Deserialize<Message>(form["message"].ToString())!;
    Issue? issue;
    lock (issues)
    {
        issue = message.Id == null ? new Issue(issues.Count + 1, login, message.Title, "New") : issues.FirstOrDefault(x => x.Id == message.Id && x.Login == login);
        if (message.Id == null)
            issues.Add(issue!);
    }
    if (issue == null)
        return Results.NotFound();

    var entry = new Entry(message.Body, new List<(string, long)>());
    var folder = Directory.CreateDirectory(Path.Combine(attachments_folder, issue.Id.ToString(), Guid.NewGuid().ToString("N")));
    foreach (var file in form.Files)
    {
        var name = Path.GetFileName(file.FileName);
        using (var target = File.Create(Path.Combine(folder.FullName, name)))
            await file.CopyToAsync(target);
        entry.Files.Add((name, file.Length));
    }
    lock (issues)
        issue.Entries.Add(entry);
    return Results.Ok();
});

// The page that UriToIssue points at.
app.MapGet("/issues/{id:int}", (int id) =>
{
    lock (issues)
    {
        var issue = issues.FirstOrDefault(x => x.Id == id);
        if (issue == null)
            return Results.NotFound();
        var page = new StringBuilder($"<html><body><h1>#{issue.Id} {Encode(issue.Title)}</h1><p>Status: {Encode(issue.Status)}</p>");
        foreach (var entry in issue.Entries)
        {
            page.Append($"<hr><pre>{Encode(entry.Body)}</pre><ul>");
            foreach (var (name, size) in entry.Files)
                page.Append($"<li>{Encode(name)} ({size} bytes)</li>");
            page.Append("</ul>");
        }
        return Results.Content(page.Append("</body></html>").ToString(), "text/html; charset=utf-8");
    }
});

app.Run();

static string Encode(string? text) => WebUtility.HtmlEncode(text ?? string.Empty);

record Authentication(string? Login, string? Password);

record Message(int? Id, string? Title, string? Body);

/// <summary>The issue's body, then its comments, each with the files attached to it.</summary>
record Entry(string? Body, List<(string Name, long Size)> Files);

record Issue(int Id, string Login, string? Title, string Status)
{
    public List<Entry> Entries { get; } = new();
}
