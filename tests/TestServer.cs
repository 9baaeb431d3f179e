/*
 * Serves a fixed map of names to bytes over HTTP on a free loopback port. Every requested path,
 * without its leading slash, is recorded in Requests, and names not in the map get 404. Disposing
 * closes the listener and stops serving.
 */
using System.Net;
using System.Net.Sockets;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>
/// The installers' server: an HTTP listener on 127.0.0.1 serving the given files, 404 for others.
/// </summary>
public sealed class TestServer : IDisposable
{
    private readonly HttpListener _listener = new();
    public List<string> Requests { get; } = new();
    public string Url { get; }

    public TestServer(Dictionary<string, byte[]> files)
    {
        // Binding to port 0 makes the OS choose a free port, which is then released for
        // HttpListener to use.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
        probe.Stop();
        _listener.Prefixes.Add(Url + "/");
        _listener.Start();
        // Requests are served one at a time on a background task.
        Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                var name = context.Request.Url!.AbsolutePath.TrimStart('/');
                // Locked because the test thread reads Requests while this loop adds to it.
                lock (Requests) Requests.Add(name);
                if (files.TryGetValue(name, out var body))
                    await context.Response.OutputStream.WriteAsync(body);
                else
                    context.Response.StatusCode = 404;
                context.Response.Close();
            }
        });
    }

    public void Dispose() => _listener.Close();
}
