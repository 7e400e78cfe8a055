/*
 * Runs the BelrafenAI actions end to end against a FakeBackend that stands behind every HttpClient
 * the site makes. Post swaps that handler into a per-call copy of the site and posts a JSON model
 * to an action. The handler records each outgoing request in order, so AssertCalledWithToken can
 * check that sign-in came first and that the endpoint call came second with the issued token.
 * Expected URLs and the username are read from the site's own ApiSettings, so they follow its
 * configuration. The failure theory varies the statuses and bodies of both calls and expects
 * success false with the action's message.
 */
using IxdeTec.UI.Models;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Text;
using Xunit;

namespace IxdeTec.UI.Tests
{
    /// <summary>
    /// Runs the site as Program.cs joins it; a fake backend answers the site's outgoing HTTP calls.
    /// </summary>
    public class BelrafenAIControllerTests : IClassFixture<WebApplicationFactory<Program>>
    {
        /// <summary>
        /// This is the default sign-in reply, and its token "token-1" is what AssertCalledWithToken
        /// expects in the Bearer header; it is const so InlineData attributes can use it.
        /// </summary>
        private const string TokenReply = "{\"token\":\"token-1\"}";

        private readonly WebApplicationFactory<Program> _factory;
        private readonly ApiSettings _settings;

        public BelrafenAIControllerTests(WebApplicationFactory<Program> factory)
        {
            _factory = factory;
            // Reading the options from the factory's services gives the same ApiSettings values
            // the running site binds from its "ApiSettings" section.
            _settings = factory.Services.GetRequiredService<IOptions<ApiSettings>>().Value;
        }

        /// <summary>
        /// Answers the auth call with AuthStatus and AuthReply, any other call with Status and Reply,
        /// and keeps every request with its body.
        /// </summary>
        private class FakeBackend : HttpMessageHandler
        {
            /// <summary>
            /// This is matched as an exact string against the request URI, so any difference in
            /// form sends the sign-in call to Status and Reply instead.
            /// </summary>
            public string AuthUrl;
            public HttpStatusCode AuthStatus = HttpStatusCode.OK;
            public string AuthReply = TokenReply;
            public HttpStatusCode Status = HttpStatusCode.OK;
            /// <summary>
            /// Kept as raw bytes so a reply can hold bytes that are not text, as the speech test
            /// needs.
            /// </summary>
            public byte[] Reply = Array.Empty<byte>();
            /// <summary>
            /// Holds entries in send order: with one sign-in per action, index 0 is the auth call
            /// and index 1 the endpoint call.
            /// </summary>
            public readonly List<(HttpRequestMessage Request, string Body)> Received = new();

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // The body is read into a string here so the assertions can parse it as JSON after
                // the action has finished.
                Received.Add((request, await request.Content.ReadAsStringAsync(cancellationToken)));
                var isAuth = request.RequestUri.ToString() == AuthUrl;
                return new HttpResponseMessage(isAuth ? AuthStatus : Status)
                {
                    Content = new ByteArrayContent(isAuth ? Encoding.UTF8.GetBytes(AuthReply) : Reply)
                };
            }
        }

        /// <summary>
        /// With the default reply "", the endpoint answers with an empty body while sign-in still
        /// answers TokenReply.
        /// </summary>
        private FakeBackend Backend(string reply = "") =>
            new FakeBackend { AuthUrl = _settings.BaseUrl + _settings.AuthEndpoint, Reply = Encoding.UTF8.GetBytes(reply) };

        private async Task<JObject> Post(FakeBackend backend, string action, object model)
        {
            // Each call builds a derived host whose every HttpClient uses this one backend
            // instance as its primary handler, so all outgoing calls land in the same Received
            // list and none reach the network; the host is disposed when the call ends.
            using var factory = _factory.WithWebHostBuilder(builder => builder.ConfigureServices(services =>
                services.ConfigureHttpClientDefaults(http => http.ConfigurePrimaryHttpMessageHandler(() => backend))));
            var response = await factory.CreateClient().PostAsync("/BelrafenAI/" + action,
                new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json"));
            // The body is parsed whatever the status code, so failure answers must also be JSON
            // objects carrying success and message.
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// The site signed in with the configured user, then called the endpoint with the token it
        /// got and the model's field.
        /// </summary>
        private void AssertCalledWithToken(FakeBackend backend, string endpoint, string field, string value)
        {
            // Exactly two calls are allowed, so a repeated sign-in or any extra request fails the
            // test.
            Assert.Equal(2, backend.Received.Count);
            // Only the username is checked; the password sent is not asserted.
            Assert.Equal(_settings.Username, (string)JObject.Parse(backend.Received[0].Body)["username"]);
            var (request, body) = backend.Received[1];
            Assert.Equal(_settings.BaseUrl + endpoint, request.RequestUri.ToString());
            Assert.Equal("Bearer token-1", request.Headers.Authorization.ToString());
            // The JObject indexer is case-sensitive, so the site must forward the field as
            // "Prompt" or "Text" even though the test posts "prompt" and "text".
            Assert.Equal(value, (string)JObject.Parse(body)[field]);
        }

        [Fact]
        public async Task GenerateImage_ReturnsTheFirstImage()
        {
            // Only the first element of data is expected back, with url surfacing as imageUrl and
            // revised_prompt as revisedPrompt.
            var backend = Backend("{\"data\":[{\"url\":\"http://images/cat.png\",\"revised_prompt\":\"a red cat, painted\"}]}");

            var reply = await Post(backend, "GenerateImage", new { prompt = "a red cat" });

            AssertCalledWithToken(backend, _settings.CreateImgEndpoint, "Prompt", "a red cat");
            Assert.True((bool)reply["success"]);
            Assert.Equal("http://images/cat.png", (string)reply["data"]["imageUrl"]);
            Assert.Equal("a red cat, painted", (string)reply["data"]["revisedPrompt"]);
        }

        [Fact]
        public async Task SummarizeText_ReturnsTheSummary()
        {
            var backend = Backend("{\"summary\":\"Cats sleep.\"}");

            var reply = await Post(backend, "SummarizeText", new { text = "Cats sleep. They sleep a lot." });

            AssertCalledWithToken(backend, _settings.SummarizeEndpoint, "Text", "Cats sleep. They sleep a lot.");
            Assert.True((bool)reply["success"]);
            Assert.Equal("Cats sleep.", (string)reply["data"]["summary"]);
        }

        [Fact]
        public async Task TextToSpeech_ReturnsTheAudioAsBase64()
        {
            var backend = Backend();
            // The answer must equal the base64 of these exact bytes, so the site has to pass the
            // audio through without treating it as text.
            backend.Reply = new byte[] { 82, 73, 70, 70, 0, 255 };

            var reply = await Post(backend, "TextToSpeech", new { text = "Hello there" });

            AssertCalledWithToken(backend, _settings.TextToSpeechEndpoint, "Text", "Hello there");
            Assert.True((bool)reply["success"]);
            Assert.Equal(Convert.ToBase64String(backend.Reply), (string)reply["data"]["base64"]);
        }

        /// <summary>
        /// Each row gives the action, the sign-in status and body, the endpoint status and body,
        /// and the expected message. For example, the last row's sign-in returns 200 with
        /// "&lt;html&gt;", and the expectation is speech's general error rather than "Token
        /// retrieval failed.".
        /// </summary>
        [Theory]
        [InlineData("GenerateImage", HttpStatusCode.Unauthorized, "", HttpStatusCode.OK, "", "Token retrieval failed.")]
        [InlineData("GenerateImage", HttpStatusCode.OK, TokenReply, HttpStatusCode.InternalServerError, "", "Failed to generate image.")]
        [InlineData("SummarizeText", HttpStatusCode.OK, TokenReply, HttpStatusCode.BadRequest, "", "Failed to summarize text.")]
        [InlineData("TextToSpeech", HttpStatusCode.OK, TokenReply, HttpStatusCode.BadGateway, "", "Failed to generate speech.")]
        [InlineData("GenerateImage", HttpStatusCode.OK, TokenReply, HttpStatusCode.OK, "{\"data\":[]}", "No image data found in response.")]
        [InlineData("SummarizeText", HttpStatusCode.OK, TokenReply, HttpStatusCode.OK, "<html>", "An error occurred while summarizing.")]
        [InlineData("TextToSpeech", HttpStatusCode.OK, "<html>", HttpStatusCode.OK, "", "An error occurred while generating speech.")]
        public async Task Failures_AnswerTheEndpointsMessage(string action, HttpStatusCode authStatus, string authReply,
            HttpStatusCode status, string reply, string message)
        {
            var backend = Backend(reply);
            backend.AuthStatus = authStatus;
            backend.AuthReply = authReply;
            backend.Status = status;

            // One model carries both prompt and text so the same object fits all three actions.
            var answer = await Post(backend, action, new { prompt = "a cat", text = "A cat." });

            Assert.False((bool)answer["success"]);
            Assert.Equal(message, (string)answer["message"]);
        }
    }
}
