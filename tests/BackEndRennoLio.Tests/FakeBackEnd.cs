using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Xunit;

namespace BackEndRennoLio.Tests {
    /// <summary>
    /// An HTTP listener on a free 127.0.0.1 port that records the JSON posted to it and answers
    /// with the status and body that the test gives.
    /// </summary>
    sealed class FakeBackEnd : IDisposable {
        readonly HttpListener listener = new();
        readonly int status;
        readonly string body;
        public string Uri { get; }
        public JsonNode? Posted { get; private set; }

        public FakeBackEnd(string body, int status = 200) {
            this.body = body;
            this.status = status;
            TcpListener probe = new(IPAddress.Loopback, 0);
            probe.Start();
            Uri = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            listener.Prefixes.Add(Uri);
            listener.Start();
            _ = Serve();
        }

        async Task Serve() {
            while (listener.IsListening) {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); } catch { return; }
                using (StreamReader reader = new(context.Request.InputStream)) {
                    Posted = JsonNode.Parse(await reader.ReadToEndAsync());
                }
                context.Response.StatusCode = status;
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }

        /// <summary>Checks that the last body posted holds exactly the keys and values given.</summary>
        public void AssertPosted(string expectedJson) {
            Assert.True(JsonNode.DeepEquals(JsonNode.Parse(expectedJson), Posted), $"posted: {Posted?.ToJsonString()}");
        }

        public void Dispose() => listener.Close();
    }
}
