using System;
using System.IO;
using System.Net;
using System.Text;

namespace MVI_Search.Plugins
{
    /// <summary>
    /// Calls to the search service and the text of failures.
    /// </summary>
    public static class WebApiUtility
    {
        /// <summary>
        /// Posts the request as JSON to the configured service address joined with the message name,
        /// with the subscription key as a header, and reads the reply as T. A failed call throws an
        /// exception carrying the service's answer.
        /// </summary>
        public static T SendReceiveVeisRequest<T>(LocalPluginContext localContext, Config config, string messageName, object request)
        {
            var service = config.VeisConfiguration.SvcConfigInfo;
            var url = service.SvcLOBServiceUrl.TrimEnd('/') + "/" + messageName;

            using (var client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                client.Headers["Ocp-Apim-Subscription-Key"] = service.ApimSubscriptionKey;
                try
                {
                    return JsonHelper.Deserialize<T>(client.UploadString(url, JsonHelper.Serialize(request)));
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    using (var reader = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        throw new Exception(messageName + " failed at " + url + ": " + ex.Message + " " + reader.ReadToEnd(), ex);
                    }
                }
            }
        }

        /// <summary>
        /// The message of the exception followed by those of its inner exceptions.
        /// </summary>
        public static string BuildExceptionMessage(Exception exception)
        {
            var message = new StringBuilder(exception.Message);
            for (var inner = exception.InnerException; inner != null; inner = inner.InnerException)
            {
                message.Append(" Inner exception: ").Append(inner.Message);
            }
            return message.ToString();
        }
    }
}
