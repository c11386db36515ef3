/*
 * Sends HTTP requests shaped like a fetch call: a URL plus an optional dynamic options object
 * whose method, body and headers properties are read through DynamicTool. FetchAsync picks the
 * verb from method and builds a body only for post and patch. It applies headers to the request
 * and its content, reads the whole response as text, and wraps it with the status code and the
 * Parse delegate in a FetchResponse. Stringify and Parse are set after construction, and without
 * Stringify no custom headers are applied.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using DraleDex;
using DraleDex.Common;
using DraleDex.CoreChecker.Helpers;

namespace DraleDex.CoreChecker.EnvironmentFunctionality
{
    public class FetchService
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        private readonly HttpClient _client;

        /// <summary>
        /// Turns the headers value into JSON text, which ApplyHeaders then reads as a map of
        /// strings.
        /// </summary>
        internal JsonStringify Stringify;
        internal JsonParse Parse;

        public FetchService(IHttpClientFactory httpClientFactory)
        {
            // The client is created under the name "FetchService", so any settings registered for
            // that name apply to every request.
            _client = httpClientFactory.CreateClient("FetchService");
        }

        public async Task<FetchResponse> FetchAsync(string url, dynamic dataObject = null)
        {
            // The method is lowercased, so "POST" and "post" both match; a missing options object
            // or method property gives null.
            var methodValue = GetMethod(dataObject);
            if (methodValue == "post")
            {
                var content = BuildBodyContent(dataObject);
                var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
                // The content headers are passed in so that a key already placed on the body, such
                // as Content-Type, is skipped for the request headers.
                ApplyHeaders(request.Headers, dataObject, content.Headers);
                var res = await _client.SendAsync(request);
                var bodyText = await res.Content.ReadAsStringAsync();
                return new FetchResponse(res.StatusCode, bodyText, Parse);
            }
            else if (methodValue == "patch")
            {
                var content = BuildBodyContent(dataObject);
                var request = new HttpRequestMessage(HttpMethod.Patch, url) { Content = content };
                ApplyHeaders(request.Headers, dataObject, content.Headers);
                var res = await _client.SendAsync(request);
                var bodyText = await res.Content.ReadAsStringAsync();
                return new FetchResponse(res.StatusCode, bodyText, Parse);
            }
            else if (methodValue == "get")
            {
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                ApplyHeaders(request.Headers, dataObject);
                var res = await _client.SendAsync(request);
                var bodyText = await res.Content.ReadAsStringAsync();
                return new FetchResponse(res.StatusCode, bodyText, Parse);
            }
            else
            {
                // Null or empty falls back to GET; any other verb is upper-cased into a custom
                // method, e.g. "delete" becomes DELETE. None of these requests carries a body,
                // even if one is given.
                var request = new HttpRequestMessage(string.IsNullOrEmpty(methodValue) ? HttpMethod.Get : new HttpMethod(methodValue.ToUpperInvariant()), url);
                ApplyHeaders(request.Headers, dataObject);
                var res = await _client.SendAsync(request);
                var bodyText = await res.Content.ReadAsStringAsync();
                return new FetchResponse(res.StatusCode, bodyText, Parse);
            }
        }

        private static string GetMethod(dynamic dataObject)
        {
            if (dataObject == null)
            {
                return null;
            }
            if (!DynamicTool.HasProperty(dataObject, "method"))
            {
                return null;
            }
            return DynamicTool.GetProperty(dataObject, "method")?.ToString()?.ToLower();
        }

        private HttpContent BuildBodyContent(dynamic dataObject)
        {
            // Without a body property, an empty text body is sent.
            HttpContent content = new StringContent(string.Empty);
            if (dataObject != null && DynamicTool.HasProperty(dataObject, "body"))
            {
                var bodyValue = DynamicTool.GetProperty(dataObject, "body");
                // The check compares the runtime type's full name with UrlSearchParams rather than
                // testing the type directly.
                if (bodyValue != null && bodyValue.GetType().ToString().Equals(typeof(UrlSearchParams).FullName))
                {
                    // If the cast yields null, an empty form is sent instead.
                    var form = new FormUrlEncodedContent((bodyValue as UrlSearchParams)?.GetAll() ?? new Dictionary<string, string>());
                    form.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                    ApplyHeaders(form.Headers, dataObject);
                    return form;
                }

                // Any other body is sent as UTF-8 text labelled application/json.
                content = new StringContent(bodyValue, Encoding.UTF8, "application/json");
                ApplyHeaders(content.Headers, dataObject);
            }
            return content;
        }

        private void ApplyHeaders(HttpHeaders headers, dynamic data, HttpHeaders contentHeaders = null)
        {
            if (data == null || !DynamicTool.HasProperty(data, "headers"))
            {
                return;
            }

            // The headers value goes through Stringify and is then parsed back; an empty result
            // applies nothing.
            var stringValue = Stringify?.Invoke(DynamicTool.GetProperty(data, "headers"))?.ToString() ?? string.Empty;
            Dictionary<string, string> deserialized;

            try
            {
                if (string.IsNullOrEmpty(stringValue))
                {
                    return;
                }

                // Only a flat JSON object with string values deserializes. Nested or numeric
                // values throw, the error is logged, and no headers from this object are applied.
                deserialized = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(stringValue);
                if (deserialized == null)
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to deserialize headers: " + ex.Message);
                return;
            }

            foreach (var (key, value) in deserialized)
            {
                // A header the body already carries isn't sent twice
                if (contentHeaders?.TryGetValues(key, out _) == true)
                {
                    continue;
                }

                // A header that belongs to the other collection, such as a content header added to
                // request headers, fails here and is only traced.
                if (!headers.TryAddWithoutValidation(key, value))
                {
                    Logger.Trace("Failed adding header: " + key);
                }
            }
        }
    }
}
