/*
 * Sends HTTP requests through the one shared client from HttpClientor and turns each outcome into
 * a tuple of response text, status code and success flag. PostJson sends a JSON body.
 * GetResponseString sends key/value pairs either as a form body for POST or in the query string
 * otherwise. MultipartPostFile sends a byte array plus optional fields as multipart form data. The
 * first two pass the request to WriteLog at Trace level before sending. Every method catches
 * exceptions, logs them and returns the message with BadRequest and false, so callers check the
 * flag rather than catch.
 */
using log4net.Core;
using Microsoft.Security.Application;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Encoder = Microsoft.Security.Application.Encoder;

namespace Gardavia.Net
{
    /// <summary>
    /// httpclient帮助类
    /// </summary>
    public static class HttpClientHelper
    {
        /// <summary>
        /// 写入日志文件
        /// </summary>
        public static async Task WriteLog(HttpRequestMessage request, CancellationToken cancellationToken = default)
        {
            // A request with no URI is logged with an empty address instead of throwing.
            var url = request.RequestUri?.ToString() ?? string.Empty;
            // Only POST gets headers and body in the log; every other method, PUT or DELETE
            // included, is logged with a GET prefix and the URL alone.
            if (request.Method == HttpMethod.Post)
            {
                var strContentHeaders = string.Empty;
                var strBody = string.Empty;
                if (request.Content != null)
                {
                    // Each content header becomes one key=value line with its values joined by
                    // semicolons, so a header X holding values a and b is written as X=a;b.
                    strContentHeaders = string.Join(Environment.NewLine, request.Content.Headers.Select(x => x.Key + "=" + string.Join(';', x.Value)));
                    if (!string.IsNullOrWhiteSpace(strContentHeaders))
                        strContentHeaders = Environment.NewLine + "Header:" + Environment.NewLine + strContentHeaders;
                    // The body is read here, before SendAsync; if reading throws, the exception
                    // reaches the caller's catch and comes back as the BadRequest tuple.
                    strBody = await request.Content.ReadAsStringAsync(cancellationToken);
                    if (!string.IsNullOrWhiteSpace(strBody))
                        strBody = Environment.NewLine + "Body:" + Environment.NewLine + strBody;
                }
                log4netHelper.WriteLog(Level.Trace, "POST: " + url + strContentHeaders + strBody);
            }
            else
            {
                log4netHelper.WriteLog(Level.Trace, "GET: " + url);
            }
        }
        /// <summary>
        /// 以Post json方式发送数据 返回内容,http状态,是否完成
        /// </summary>
        /// <param name="contentHeaders">Post的Content的Headers</param>
        public static async Task<(string returnContent, System.Net.HttpStatusCode status, bool success)> PostJson(string url, string json
            , ICollection<KeyValuePair<string, string>>? contentHeaders = null, Encoding? encodingForm = null, CancellationToken cancellationToken = default)
        {
            try
            {
                url ??= string.Empty;
                contentHeaders ??= new List<KeyValuePair<string, string>>();
                // With no encodingForm the JSON text is encoded as UTF-8.
                encodingForm ??= Encoding.UTF8;
                HttpRequestMessage request = new(HttpMethod.Post, url)
                {
                    Content = new PostContent(json, encodingForm)
                };
                // Content-Type is fixed to application/json before the caller's headers are added,
                // so a Content-Type entry in contentHeaders is skipped by the Contains check
                // below.
                request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");
                foreach (var header in contentHeaders)
                {
                    // A header that is already present keeps its value instead of gaining a second
                    // one; with duplicate keys in contentHeaders only the first is applied.
                    if (!request.Content.Headers.Contains(header.Key))
                    {
                        request.Content.Headers.Add(header.Key, header.Value);
                    }
                }
                await WriteLog(request, cancellationToken);
                var response = await HttpClientor.Instance.Client.SendAsync(request, cancellationToken);
                var success = response.IsSuccessStatusCode;
                string rsp = string.Empty;
                // A body that cannot be read leaves the content empty and the call failed, but still
                // reports the real status code.
                try
                {
                    rsp = await response.Content.ReadAsStringAsync(cancellationToken);
                }
                catch { success = false; }
                // Success needs a 2xx status, a readable body and an uncancelled token; a
                // cancellation that arrives after the body is read still yields false, but the
                // content and status are kept.
                return (rsp, response.StatusCode, success && !cancellationToken.IsCancellationRequested);
            }
            catch (Exception ex)
            {
                log4netHelper.WriteException(ex);
                // Any thrown exception, including a network failure or a cancellation during
                // SendAsync, is reported as BadRequest with the exception message as content, so a
                // 400 here does not mean the server answered.
                return (ex.Message, System.Net.HttpStatusCode.BadRequest, false);
            }
        }
        
        /// <summary>
        /// 获取网页返回内容 如果方式为post contentHeaders有:  Content-Type multipart/form-data;  charset=utf-8;  boundary=ABCD...  如果方式为get则忽略
        /// </summary>
        /// <param name="contentHeaders">Post的Content的Headers</param>
        /// <param name="contentType">Post的Content的Headers Content-Type 例如:multipart/form-data 或着 application/x-www-form-urlencoded</param>
        public static async Task<(string returnContent, System.Net.HttpStatusCode status, bool success)> GetResponseString(string url
            , HttpMethod? method = null, ICollection<KeyValuePair<string, string>>? ps = null, ICollection<KeyValuePair<string, string>>? contentHeaders = null, string? contentType = null
            , bool disableCache = true, Encoding? encodingQuery = null, Func<string, Encoding, string>? encodeQuery = null
            , Encoding? encodingForm = null, Func<string, Encoding, string>? encodeForm = null
            , CancellationToken cancellationToken = default)
        {
            try
            {
                url ??= string.Empty;
                // With no method given, the request is a GET.
                method ??= HttpMethod.Get;
                ps ??= new List<KeyValuePair<string, string>>();
                contentHeaders ??= new List<KeyValuePair<string, string>>();
                encodingQuery ??= Encoding.UTF8;
                encodeQuery ??= Encoder.UrlEncode;
                encodingForm ??= Encoding.UTF8;
                encodeForm ??= Encoder.UrlEncode;
                HttpRequestMessage request;
                // Only POST builds a body; any other method, PUT or DELETE included, falls to the
                // else branch and is sent as a GET.
                if (method == HttpMethod.Post)
                {
                    request = new(HttpMethod.Post, url)
                    {
                        Content = new PostContent(ps, encodingForm, encodeForm)
                    };
                    // contentHeaders are applied only when contentType is given; with a blank
                    // contentType both are ignored and the content keeps whatever headers
                    // PostContent set.
                    if (!string.IsNullOrWhiteSpace(contentType))
                    {
                        // Parse throws on a malformed media type, which ends in the BadRequest
                        // result rather than an exception to the caller.
                        request.Content!.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
                        foreach (var header in contentHeaders)
                        {
                            if (!request.Content.Headers.Contains(header.Key))
                            {
                                request.Content.Headers.Add(header.Key, header.Value);
                            }
                        }
                    }
                }
                else
                {
                    // For non-POST requests, ps go into the URL through UrlAddParams with the
                    // query encoding and encoder, and the request carries no content.
                    url = url.UrlAddParams(ps, encodingQuery, encodeQuery);
                    request = new(HttpMethod.Get, url);
                }
                // Cache-Control goes on this request alone; the shared client's default headers,
                // which other threads' requests read, are left as they are.
                if (disableCache) request.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true };
                await WriteLog(request, cancellationToken);
                var response = await HttpClientor.Instance.Client.SendAsync(request, cancellationToken);
                var success = response.IsSuccessStatusCode;
                string rsp = string.Empty;
                try
                {
                    rsp = await response.Content.ReadAsStringAsync(cancellationToken);
                }
                catch { success = false; }
                // The same success rule as PostJson applies: 2xx, a readable body and no
                // cancellation.
                return (rsp, response.StatusCode, success && !cancellationToken.IsCancellationRequested);
            }
            catch (Exception ex)
            {
                log4netHelper.WriteException(ex);
                return (ex.Message, System.Net.HttpStatusCode.BadRequest, false);
            }
        }

        /// <summary>
        /// multipartform-data表单发送文件(可带多个键值对) 返回内容,http状态，是否成功
        /// </summary>
        /// <param name="uploadName">上传的文件名称</param>
        public static async Task<(string returnContent, System.Net.HttpStatusCode status, bool success)> MultipartPostFile(string url, string uploadName
            , byte[] fileContent, ICollection<KeyValuePair<string, string>>? ps = null, ICollection<KeyValuePair<string, string>>? headers = null
            , Encoding? encodingForm = null, Func<string, Encoding, string>? encodeForm = null
            , CancellationToken cancellationToken = default)
        {
            try
            {
                url ??= string.Empty;
                ps ??= new List<KeyValuePair<string, string>>();
                headers ??= new List<KeyValuePair<string, string>>();
                encodingForm ??= Encoding.UTF8;
                // The encoder is applied only to the part name; the file name given as the third
                // argument is uploadName as passed.
                encodeForm ??= Encoder.UrlEncode;
                // The file part is named after the upload and carries it as its file name.
                MultipartFormDataContent form = new()
                {
                    {
                        new ByteArrayContent(fileContent), encodeForm.Invoke(uploadName, encodingForm), uploadName
                    }
                };
                HttpRequestMessage request = new(HttpMethod.Post, url)
                {
                    Content = form
                };
                // Each form field is added after the file as a part of its own, named by its key.
                if (ps.Count != 0)
                {
                    // Field values are written with encodingForm, but their keys are not passed
                    // through encodeForm.
                    foreach (var p in ps) form.Add(new StringContent(p.Value, encodingForm), p.Key);
                }
                foreach (var header in headers)
                {
                    // These go on the request headers, not the content; Add throws for
                    // content-only names such as Content-Type, which ends in the BadRequest
                    // result.
                    request.Headers.Add(header.Key, header.Value);
                }
                // Sent without a WriteLog call, so an upload leaves no Trace entry.
                var response = await HttpClientor.Instance.Client.SendAsync(request, cancellationToken);
                var success = response.IsSuccessStatusCode;
                string rsp = string.Empty;
                try
                {
                    rsp = await response.Content.ReadAsStringAsync(cancellationToken);
                }
                catch { success = false; }
                return (rsp, response.StatusCode, success && !cancellationToken.IsCancellationRequested);
            }
            catch (Exception ex)
            {
                log4netHelper.WriteException(ex);
                return (ex.Message, System.Net.HttpStatusCode.BadRequest, false);
            }
        }
    }
}
