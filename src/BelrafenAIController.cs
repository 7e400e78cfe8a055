/*
 * Forwards image generation, text summarization and text-to-speech requests from browser JSON
 * posts to an external API configured in ApiSettings. Each POST action first calls GetToken, which
 * posts the configured username and password to the auth endpoint. It then sends its bound model
 * as JSON, with the token as a bearer header, to BaseUrl plus its own endpoint path. Upstream
 * results are reshaped into an envelope with success, message and an optional data object. Every
 * return path of the POST actions is a JsonResult, so failures show up in the success flag and not
 * in the status code.
 */
using IxdeTec.UI.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;

namespace IxdeTec.UI.Controllers
{
    /// <summary>
    /// Every action route is prefixed with "BelrafenAI", so the pages and endpoints resolve as
    /// BelrafenAI/Index, BelrafenAI/GenerateImage and so on.
    /// </summary>
    [Route("BelrafenAI")]
    public class BelrafenAIController : Controller
    {
        /// <summary>
        /// Supplies a new HttpClient for each call, so headers set on DefaultRequestHeaders apply
        /// only to that one client instance.
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// Read once from IOptions.Value; holds BaseUrl, the per-operation endpoint paths and the
        /// credentials used by GetToken.
        /// </summary>
        private readonly ApiSettings _apiSettings;

        public BelrafenAIController(IHttpClientFactory httpClientFactory, IOptions<ApiSettings> apiSettings)
        {
            _httpClientFactory = httpClientFactory;
            _apiSettings = apiSettings.Value;
        }

        [HttpGet]
        [Route("Index")]
        public IActionResult Index()
        {
            // Only GET action here; it renders its view with no model.
            return View();
        }

        [HttpPost]
        [Route("GenerateImage")]
        public async Task<IActionResult> GenerateImage([FromBody] ImageGenerationModel model)
        {
            try
            {
                // A fresh token is requested on every call; null or empty means the auth call
                // returned a non-success status or its body had no token.
                var token = await GetToken();
                if (string.IsNullOrEmpty(token))
                {
                    return Json(new
                    {
                        success = false,
                        message = "Token retrieval failed."
                    });
                }

                var client = _httpClientFactory.CreateClient();

                // Set on the client defaults so the PostAsync below carries the bearer token.
                client.DefaultRequestHeaders.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                client.DefaultRequestHeaders.Accept.Add(
                    new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("*/*"));


                // The bound model is serialized with Newtonsoft.Json and sent as a UTF-8
                // application/json body.
                var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");

                // Plain string concatenation with no separator added, so exactly one of BaseUrl
                // and the endpoint path must supply the joining slash.
                var response = await client.PostAsync(_apiSettings.BaseUrl + _apiSettings.CreateImgEndpoint, content);

                // Any non-2xx status gives a failure envelope; the upstream body is discarded.
                if (!response.IsSuccessStatusCode)
                {
                    return Json(new
                    {
                        success = false,
                        message = "Failed to generate image."
                    });
                    
                }

                var jsonString = await response.Content.ReadAsStringAsync();

                // Parse throws if the body is not a JSON object, which lands in the catch below.
                var jsonObject = JObject.Parse(jsonString);
                // If "data" is missing or is not an array, the as cast yields null and the code
                // falls through to the "No image data" reply.
                var dataArray = jsonObject["data"] as JArray;

                if (dataArray != null && dataArray.Count > 0)
                {
                    // Only the first element is used; any further images in the array are ignored.
                    var firstItem = dataArray[0]; 
                    // The null-conditional lookups let a missing "url" or "revised_prompt" come
                    // back as null inside a success reply.
                    var imageUrl = firstItem["url"]?.ToString();
                    var revisedPrompt = firstItem["revised_prompt"]?.ToString();

                    return Json(new
                    {
                        success = true,
                        message = "Image generated successfully!",
                        data = new
                        {
                            imageUrl = imageUrl,
                            revisedPrompt = revisedPrompt
                        }
                    }); 
                }

                return Json(new
                {
                    success = false,
                    message = "No image data found in response."
                });
            }
            catch
            {
                // Any exception, including those from GetToken, the HTTP call or JSON parsing,
                // becomes this generic message, and no exception details reach the caller.
                return Json(new
                {
                    success = false,
                    message = "An error occurred while generating image."
                });
            }
        }

        [HttpPost]
        [Route("SummarizeText")]
        public async Task<IActionResult> SummarizeText([FromBody] SummaryModel model)
        {
            try
            {
                var token = await GetToken();
                if (string.IsNullOrEmpty(token))
                {
                    return Json(new
                    {
                        success = false,
                        message = "Token retrieval failed."
                    });
                }

                var client = _httpClientFactory.CreateClient();

                client.DefaultRequestHeaders.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                client.DefaultRequestHeaders.Accept.Add(
                    new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("*/*"));


                var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");

                // Same token, header and body steps as GenerateImage, sent to the summarize
                // endpoint.
                var response = await client.PostAsync(_apiSettings.BaseUrl + _apiSettings.SummarizeEndpoint, content);

                if (!response.IsSuccessStatusCode)
                {
                    return Json(new
                    {
                        success = false,
                        message = "Failed to summarize text."
                    });
                }

                var result = await response.Content.ReadAsStringAsync();

                var jsonObject = JObject.Parse(result);
                // A missing "summary" key gives null here, yet the reply still reports success.
                string summary = jsonObject["summary"]?.ToString();

                return Json(new
                {
                    success = true,
                    message = "Summary generated successfully!",
                    data = new
                    {
                        summary = summary
                    }
                });
            }

            catch
            {
                return Json(new
                {
                    success = false,
                    message = "An error occurred while summarizing."
                });
            }
        }

        [HttpPost]
        [Route("TextToSpeech")]
        public async Task<IActionResult> TextToSpeech([FromBody] SpeechModel model)
        {
            try
            {
                var token = await GetToken();
                if (string.IsNullOrEmpty(token))
                {
                    return Json(new
                    {
                        success = false,
                        message = "Token retrieval failed."
                    });
                }

                var client = _httpClientFactory.CreateClient();

                client.DefaultRequestHeaders.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                client.DefaultRequestHeaders.Accept.Add(
                    new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("*/*"));


                var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");

                var response = await client.PostAsync(_apiSettings.BaseUrl + _apiSettings.TextToSpeechEndpoint, content);

                if (!response.IsSuccessStatusCode)
                {
                    return Json(new
                    {
                        success = false,
                        message = "Failed to generate speech."
                    });
                }

                // The body is read as raw bytes whatever its content type, and is treated as the
                // audio.
                var audioBytes = await response.Content.ReadAsByteArrayAsync();

                // Base64 grows the payload by about 4/3; for example, 30,000 audio bytes become a
                // 40,000-character string.
                var base64Audio = Convert.ToBase64String(audioBytes);

                return Json(new
                {
                    success = true,
                    message = "Speech audio generated!",
                    data = new
                    {
                        Base64 = base64Audio
                    }
                });
            }
            catch
            {
                return Json(new
                {
                    success = false,
                    message = "An error occurred while generating speech."
                });
            }

        }

        /// <summary>
        /// Posts the credentials as a JSON object with username and password and no Authorization
        /// header, then returns the response's "token" value or null.
        /// </summary>
        private async Task<string> GetToken()
        {
            var authModel = new
            {
                username = _apiSettings.Username,
                password = _apiSettings.Password
            };

            var client = _httpClientFactory.CreateClient();
            var content = new StringContent(JsonConvert.SerializeObject(authModel), Encoding.UTF8, "application/json");

            var response = await client.PostAsync(_apiSettings.BaseUrl + _apiSettings.AuthEndpoint, content);
            if (!response.IsSuccessStatusCode)
            {
                // Null makes every caller reply with "Token retrieval failed."
                return null;
            }

            var result = await response.Content.ReadAsStringAsync();
            // Without a target type this yields a JToken, so json.token is a dynamic member lookup
            // at runtime; for a JSON object, a missing "token" member gives null.
            dynamic json = JsonConvert.DeserializeObject(result);
            return json?.token;
        }
    }
}
