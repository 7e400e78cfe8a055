/*
 * Requests seven pages through the test server and checks that each one carries its own title
 * element. It then checks that the BelrafenAI page holds the three input ids and the script calls
 * that post to each action.
 */
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace IxdeTec.UI.Tests
{
    public class PagesTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly WebApplicationFactory<Program> _factory;

        public PagesTests(WebApplicationFactory<Program> factory) => _factory = factory;

        [Fact]
        public async Task EachPage_AnswersWithItsOwnTitle()
        {
            var client = _factory.CreateClient();
            var pages = new Dictionary<string, string>
            {
                ["/BelrafenAI/Index"] = "Belrafen AI",
                ["/Policy/PrivacyPolicy"] = "Privacy Policy",
                ["/Policy/TermsOfUse"] = "Terms of Use",
                ["/Policy/CookiePolicy"] = "Cookie Policy",
                ["/Solution/Index"] = "Solutions",
                ["/Solution/Detail"] = "Solution Detail",
                ["/UILayout/Index"] = "UI Layout"
            };

            foreach (var (path, title) in pages)
            {
                // GetStringAsync throws on a non-success status, so a page that is missing or
                // fails stops the test here.
                var html = await client.GetStringAsync(path);
                Assert.Contains($"<title>{title}</title>", html);
            }

            var ai = await client.GetStringAsync("/BelrafenAI/Index");
            // The last entry checks that the script builds its URL from '/BelrafenAI/' and the
            // action name, the same paths the controller tests post to.
            foreach (var control in new[] { "id=\"prompt\"", "id=\"summaryText\"", "id=\"speechText\"",
                "post('GenerateImage'", "post('SummarizeText'", "post('TextToSpeech'", "'/BelrafenAI/' + action" })
            {
                Assert.Contains(control, ai);
            }
        }
    }
}
