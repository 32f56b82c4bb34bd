// Stand-in HTTP server: a loopback HttpListener that hands each request to the handler registered for its path.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace POST.Server;

public sealed class HttpRequestData
{
    public string Method { get; init; }
    public string Path { get; init; }
    public System.Collections.Specialized.NameValueCollection Query { get; init; }
    public string Body { get; init; }
    public NameValueCollectionLike Form => new(Body);
}

/// <summary>Reads an application/x-www-form-urlencoded body.</summary>
public sealed class NameValueCollectionLike
{
    readonly System.Collections.Specialized.NameValueCollection _values;
    public NameValueCollectionLike(string body) => _values = System.Web.HttpUtility.ParseQueryString(body ?? "");
    public string this[string key] => _values[key];
}

public sealed record HttpAnswer(int Status, string Body, string ContentType = "application/json")
{
    public static HttpAnswer Ok(string body, string contentType = "application/json") => new(200, body, contentType);
    public static HttpAnswer Json(object value) => new(200, Newtonsoft.Json.JsonConvert.SerializeObject(value));
}

public sealed class HttpServer : IDisposable
{
    readonly HttpListener _listener = new();
    readonly List<(string Method, string Path, Func<HttpRequestData, HttpAnswer> Handler)> _routes = new();
    public int Port { get; }

    public HttpServer(int port)
    {
        Port = port == 0 ? FreePort() : port;
        _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
    }

    static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        var port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>Registers a handler for a method ("GET", "POST" or "*") and an exact path (case-insensitive).</summary>
    public void Map(string method, string path, Func<HttpRequestData, HttpAnswer> handler) => _routes.Add((method, path, handler));

    public void Start()
    {
        _listener.Start();
        Task.Run(LoopAsync);
    }

    async Task LoopAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch { return; }
            _ = Task.Run(() => Handle(context));
        }
    }

    void Handle(HttpListenerContext context)
    {
        var request = context.Request;
        HttpAnswer answer;
        try
        {
            string body;
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
                body = reader.ReadToEnd();
            var data = new HttpRequestData { Method = request.HttpMethod, Path = request.Url.AbsolutePath, Query = request.QueryString, Body = body };
            var route = _routes.FirstOrDefault(r => (r.Method == "*" || r.Method == data.Method) && string.Equals(r.Path, data.Path, StringComparison.OrdinalIgnoreCase));
            answer = route.Handler == null ? new HttpAnswer(404, "not found", "text/plain") : route.Handler(data);
        }
        catch (Exception e)
        {
            answer = new HttpAnswer(500, e.Message, "text/plain");
        }
        var bytes = Encoding.UTF8.GetBytes(answer.Body ?? "");
        context.Response.StatusCode = answer.Status;
        context.Response.ContentType = answer.ContentType + "; charset=utf-8";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }

    public void Dispose()
    {
        try { _listener.Stop(); _listener.Close(); } catch { }
    }
}
