// Stand-in for the AI backend that BelrafenAIController calls, for trying the site on this machine.
// It serves the four paths of src/appsettings.json: sign-in hands out a fresh random token for the
// configured username and password only; the other three answer 401 without such a token and 400
// for an empty prompt or text. The image is the prompt's text drawn into an SVG data URL, the summary
// is the text's leading sentences, and speech is the WAV that espeak-ng makes of the text.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

var app = WebApplication.CreateBuilder(args).Build();
var tokens = new ConcurrentDictionary<string, bool>();

bool Authorized(HttpRequest request) =>
    request.Headers.Authorization.ToString() is var header
    && header.StartsWith("Bearer ") && tokens.ContainsKey(header["Bearer ".Length..]);

app.MapPost("/api/auth", (Body body) =>
{
    if (app.Configuration["Username"] is not { Length: > 0 } username
        || body.Username != username || body.Password != app.Configuration["Password"])
    {
        return Results.Unauthorized();
    }
    var token = RandomNumberGenerator.GetHexString(32);
    tokens[token] = true;
    return Results.Ok(new { token });
});

app.MapPost("/api/images", (Body body, HttpRequest request) =>
{
    if (!Authorized(request)) return Results.Unauthorized();
    var prompt = body.Prompt?.Trim();
    if (string.IsNullOrEmpty(prompt)) return Results.BadRequest();

    var svg = "<svg xmlns='http://www.w3.org/2000/svg' width='512' height='512'><rect width='100%' height='100%' fill='#def'/>"
        + $"<text x='50%' y='50%' text-anchor='middle' font-size='20'>{SecurityElement.Escape(prompt)}</text></svg>";
    var url = "data:image/svg+xml;base64," + Convert.ToBase64String(Encoding.UTF8.GetBytes(svg));
    return Results.Ok(new { data = new[] { new { url, revised_prompt = prompt } } });
});

app.MapPost("/api/summarize", (Body body, HttpRequest request) =>
{
    if (!Authorized(request)) return Results.Unauthorized();
    if (string.IsNullOrWhiteSpace(body.Text)) return Results.BadRequest();

    // The leading third of the sentences, at least one.
    var sentences = Regex.Split(body.Text.Trim(), @"(?<=[.!?])\s+");
    return Results.Ok(new { summary = string.Join(" ", sentences.Take((sentences.Length + 2) / 3)) });
});

app.MapPost("/api/speech", async (Body body, HttpRequest request) =>
{
    if (!Authorized(request)) return Results.Unauthorized();
    if (string.IsNullOrWhiteSpace(body.Text)) return Results.BadRequest();

    using var espeak = Process.Start(new ProcessStartInfo("espeak-ng", "--stdout --stdin")
    {
        RedirectStandardInput = true,
        RedirectStandardOutput = true
    });
    var audio = new MemoryStream();
    var reading = espeak.StandardOutput.BaseStream.CopyToAsync(audio);
    await espeak.StandardInput.WriteAsync(body.Text);
    espeak.StandardInput.Close();
    await reading;
    await espeak.WaitForExitAsync();
    return espeak.ExitCode == 0 ? Results.File(audio.ToArray(), "audio/wav") : Results.StatusCode(500);
});

app.Run();

record Body(string Username, string Password, string Prompt, string Text);
