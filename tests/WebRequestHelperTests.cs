/*
 * Runs a local HttpListener that answers one GET with plain text and one POST with a
 * deflate-packed body. It checks that DoGet returns the text as is. It also checks that DoPost
 * sends its fields form-encoded and returns the unpacked UTF-8 answer.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using JobPingTaiWork;
using Xunit;

namespace JobPingTaiWork.Tests
{
    public class WebRequestHelperTests
    {
        [Fact]
        public async Task DoGetReadsThePlainBodyAndFormDoPostSendsFieldsAndUnpacksDeflate()
        {
            // Finds a free port by binding port 0 and releasing it, so that HttpListener can take
            // that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            string received = null;
            // The server task serves exactly two requests in order, so DoGet must run before
            // DoPost.
            Task server = Task.Run(async () =>
            {
                HttpListenerContext get = await listener.GetContextAsync();
                byte[] plain = Encoding.UTF8.GetBytes("GET " + get.Request.HttpMethod);
                get.Response.OutputStream.Write(plain, 0, plain.Length);
                get.Response.Close();

                HttpListenerContext post = await listener.GetContextAsync();
                using (var reader = new StreamReader(post.Request.InputStream, Encoding.UTF8))
                    received = post.Request.ContentType + " " + reader.ReadToEnd();
                post.Response.AddHeader("Content-Encoding", "deflate");
                // Disposing the DeflateStream before Close writes out the rest of the compressed
                // data, and the header tells the client it is raw deflate.
                using (var deflate = new DeflateStream(post.Response.OutputStream, CompressionMode.Compress))
                {
                    byte[] body = Encoding.UTF8.GetBytes("{\"msg\":\"已收到\"}");
                    deflate.Write(body, 0, body.Length);
                }
                post.Response.Close();
            });

            Assert.Equal("GET GET", WebRequestHelper.DoGet(url));
            // The bill value holds &, =, +, % and Chinese text, so it comes back intact only if
            // every field is URL-encoded.
            string answer = WebRequestHelper.DoPost(url, new Dictionary<string, string> { ["bno"] = "提单1&x=1+2%", ["type"] = "0" });
            await server;

            Assert.Equal("{\"msg\":\"已收到\"}", answer);
            Assert.StartsWith("application/x-www-form-urlencoded ", received);
            // Parses the body after the content type back into fields, so the test compares values
            // whatever the field order or encoding details.
            var fields = HttpUtility.ParseQueryString(received.Substring(received.IndexOf(' ') + 1));
            Assert.Equal("提单1&x=1+2%", fields["bno"]);
            Assert.Equal("0", fields["type"]);
        }
    }
}
