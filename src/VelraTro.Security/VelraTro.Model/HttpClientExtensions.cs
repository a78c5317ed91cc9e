/*
 * Sends request objects over HTTP and deserializes the JSON reply. All three public methods go
 * through SendAsync. SendAsync picks the RequestAttribute on the request type that matches the
 * chosen kind and appends its path to the endpoint. For GET it flattens properties into a query
 * string; for any other method it serializes the object as the body. The reply becomes TResponse
 * and is also kept raw in Result. DoGetAsync and DoPostAsync use the shared date settings and
 * require a success status. ExecuteAsyc takes both from the caller and sends to the request's own
 * EndPointBaseUri.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace VelraTro.Model
{
    public static class HttpClientExtensions
    {
        /// <summary>
        /// Shared so that request and response dates use JsonDateTimeConverter's format in both
        /// directions.
        /// </summary>
        private static readonly JsonSerializerSettings DefaultSettings = new JsonSerializerSettings { Converters = { new JsonDateTimeConverter() } };

        /// <summary>
        /// GET 请求：参数放在查询串中
        /// </summary>
        public static Task<TResponse> DoGetAsync<TRequest, TResponse>(this HttpClient client, TRequest request, string endPoint)
            where TRequest : IRequest
            where TResponse : ResponseBase
            => client.SendAsync<TResponse>(request, new Uri(endPoint), DefaultSettings, true, typeof(GetRequestAttribute));

        /// <summary>
        /// POST 请求：请求体为 JSON
        /// </summary>
        public static Task<TResponse> DoPostAsync<TRequest, TResponse>(this HttpClient client, TRequest request, string endPoint)
            where TRequest : IRequest
            where TResponse : ResponseBase
            => client.SendAsync<TResponse>(request, new Uri(endPoint), DefaultSettings, true, typeof(PostRequestAttribute));

        /// <summary>
        /// 按请求标注的方式发送到 EndPointBaseUri
        /// </summary>
        public static Task<TResponse> ExecuteAsyc<TResponse>(this HttpClient client, RequestBase request, JsonSerializerSettings settings, bool ensureSuccess = true)
            where TResponse : ResponseBase
            => client.SendAsync<TResponse>(request, request.EndPointBaseUri, settings, ensureSuccess, typeof(RequestAttribute));

        private static async Task<TResponse> SendAsync<TResponse>(this HttpClient client, object request, Uri endPoint, JsonSerializerSettings settings, bool ensureSuccess, Type kind)
            where TResponse : ResponseBase
        {
            // Only an attribute of the chosen kind is accepted. Example: DoGetAsync with
            // BasicBindRequest, which carries only PostRequest, throws InvalidOperationException
            // instead of sending a POST.
            var attribute = TypeDescriptor.GetAttributes(request.GetType()).OfType<RequestAttribute>().FirstOrDefault(kind.IsInstanceOfType)
                ?? throw new InvalidOperationException($"{request.GetType().Name} 未标注 {kind.Name}");
            // A Uri with only a host has an AbsoluteUri that ends in a slash; trimming it keeps
            // the join to a single slash before the path.
            var uri = endPoint.AbsoluteUri.TrimEnd('/') + attribute.Path;

            HttpContent content = null;
            // Any method other than GET gets a JSON body.
            if (attribute.Method == HttpMethod.Get)
            {
                var query = new List<string>();
                AddQuery(query, request);
                // With no parameters the URI still ends with a bare question mark.
                uri += "?" + string.Join("&", query);
            }
            else
            {
                // JsonIgnore on RequestBase keeps the endpoint, service provider and logger out of
                // the body.
                content = new StringContent(JsonConvert.SerializeObject(request, settings), Encoding.UTF8, attribute.ContentType);
            }

            using var message = new HttpRequestMessage(attribute.Method, uri) { Content = content };
            using var response = await client.SendAsync(message);
            // When ensureSuccess is false, a non-success reply is still deserialized, so error
            // bodies reach the caller.
            if (ensureSuccess) response.EnsureSuccessStatusCode();

            var body = await response.Content.ReadAsStringAsync();
            var result = JsonConvert.DeserializeObject<TResponse>(body, settings);
            // A JSON null body deserializes to null, which is returned with no raw text kept.
            // Otherwise Result is set, which makes ResponseBase.IsSuccessful true even when the
            // body reports a logical error.
            if (result is not null) result.Result = body;
            return result;
        }

        /// <summary>
        /// 非 NotParameter 且有值的属性作为参数，类对象展开其属性
        /// </summary>
        private static void AddQuery(List<string> query, object value)
        {
            // Nested objects are expanded by recursion, with no prefix on their names. Example:
            // BaseInfo with smart_device_sn A1 adds smart_device_sn=A1.
            foreach (var property in value.GetType().GetProperties())
            {
                if (Attribute.IsDefined(property, typeof(NotParameterAttribute))) continue;

                var item = property.GetValue(value);
                // Null values are skipped, so they cannot be told apart from properties that are
                // absent.
                if (item is null) continue;

                // A boxed nullable DateTime also matches here, so dates in a query use the same
                // text as dates in bodies.
                if (item is DateTime time) item = time.ToString(JsonDateTimeConverter.Format);
                // Values are converted with the invariant culture, so an enum is sent by name and
                // a decimal with a dot; both name and value are percent-escaped.
                if (item is string || item.GetType().IsValueType)
                    query.Add($"{Uri.EscapeDataString(property.Name)}={Uri.EscapeDataString(Convert.ToString(item, CultureInfo.InvariantCulture))}");
                else
                    AddQuery(query, item);
            }
        }
    }
}
