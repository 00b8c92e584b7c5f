/*
 * Sends HTTP requests through HttpWebRequest and returns the response body as a string. DoGet
 * reads a plain response. The two DoPost overloads send either a JSON body or form-encoded pairs
 * with a caller-given timeout in milliseconds, ask for gzip or deflate, and pass the response to
 * GetResponseBody, which picks a decompressor from the Content-Encoding header. Every method first
 * sets the process-wide ServicePointManager.SecurityProtocol, so calling any of them changes the
 * TLS settings for all later connections in the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;

namespace JobPingTaiWork
{
    /// <summary> 
    /// 使用WebRequest/WebResponse进行Http请求的帮助类 
    /// </summary> 
    public static class WebRequestHelper
    {
        /// <summary> 
        /// 以Get请求方式，取得指定地址的字符串结果 
        /// </summary> 
        /// <param name="url"></param> 
        /// <returns></returns> 
        public static string DoGet(string url)
        {
            string result = "";

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "GET";
            req.ContentLength = 0;

            // GetResponse throws WebException for error status codes and network failures, so the
            // caller gets an exception instead of an error body.
            WebResponse wr = req.GetResponse();
            StreamReader sr = new StreamReader(wr.GetResponseStream());

            try
            {
                result = sr.ReadToEnd();
            }
            finally
            {
                // Both the response and the reader are closed even when reading fails.
                wr.Close();
                sr.Close();
            }

            return result;
        }

        /// <summary> 
        /// 以Post请求方式，请求指定地址，请求的数据为Json格式数据，返回字符串结果 
        /// </summary> 
        /// <param name="url"></param> 
        /// <param name="json"></param> 
        /// <returns></returns> 
        public static string DoPost(string url, string json, int timeout = 10000)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;

            //向服务器发送post数据 
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            // Timeout is in milliseconds and applies to GetRequestStream and GetResponse; the
            // default of 10000 waits 10 seconds.
            request.Timeout = timeout;
            // AutomaticDecompression is not set, so a compressed reply arrives as raw bytes and
            // GetResponseBody decompresses it.
            request.Headers.Add("Accept-Encoding", "gzip, deflate");
            if (!string.IsNullOrWhiteSpace(json))
            {
                byte[] payload = Encoding.UTF8.GetBytes(json);
                request.ContentType = "application/json; charset=utf-8";// 
                // The length is counted in UTF-8 bytes, not characters, so it equals
                // payload.Length; a Chinese character counts as three bytes.
                request.ContentLength = Encoding.UTF8.GetByteCount(json);
                Stream writer = request.GetRequestStream();
                writer.Write(payload, 0, payload.Length);
                writer.Close();
            }
            else
            {
                // A null or blank json sends an empty body with no Content-Type.
                request.ContentLength = 0;
            }

            var response = (HttpWebResponse)request.GetResponse();

            return GetResponseBody(response);
        }

        /// <summary> 
        /// 以Post请求方式，请求指定地址，请求的数据为Form提交的数据，返回字符串结果 
        /// </summary> 
        /// <param name="url"></param> 
        /// <param name="dic"></param> 
        /// <returns></returns> 
        public static string DoPost(string url, Dictionary<string, string> dic, int timeout = 10000)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;

            //向服务器发送post数据 
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.Timeout = timeout;
            request.Headers.Add("Accept-Encoding", "gzip, deflate");

            // Pairs are joined as key=value separated by &, in dictionary order. Keys and values
            // are URL-encoded.
            if (dic.Count > 0)
            {
                var postData = string.Empty;
                foreach (var item in dic)
                {
                    if (postData.Length > 0)
                    {
                        postData += "&";
                    }
                    // WebUtility.UrlEncode turns spaces into '+' and escapes '&' and '='; for
                    // example, {a: "x y", b: "1&2"} becomes a=x+y&b=1%262.
                    postData += WebUtility.UrlEncode(item.Key) + "=" + WebUtility.UrlEncode(item.Value);
                }

                var payload = Encoding.UTF8.GetBytes(postData);
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = payload.Length;

                Stream writer = request.GetRequestStream();
                writer.Write(payload, 0, payload.Length);
                writer.Close();
            }
            else
            {
                // An empty dictionary posts an empty body with no Content-Type.
                request.ContentLength = 0;
            }

            var response = (HttpWebResponse)request.GetResponse();

            return GetResponseBody(response);
        }
        #region 内部方法

        /// <summary> 
        /// 读取返回结果 
        /// </summary> 
        /// <param name="response"></param> 
        /// <returns></returns> 
        private static string GetResponseBody(HttpWebResponse response)
        {
            string body = string.Empty;

            // 压缩可能是gzip，也可能是deflate，需要判断 
            if (response.ContentEncoding.ToLower().Contains("gzip"))
            {
                using (GZipStream stream = new GZipStream(response.GetResponseStream(), CompressionMode.Decompress))
                {
                    // All three readers decode UTF-8, switching only if the body starts with a
                    // byte order mark.
                    using (StreamReader reader = new StreamReader(stream))
                        body = reader.ReadToEnd();
                }
            }
            else if (response.ContentEncoding.ToLower().Contains("deflate"))
            {
                using (DeflateStream stream = new DeflateStream(response.GetResponseStream(), CompressionMode.Decompress))
                {
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                }
            }
            else
            {
                // A body with no recognized encoding is read as it arrives.
                using (Stream stream = response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                }
            }
            return body;
        }

        #endregion
    }
}
