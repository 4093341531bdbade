// Stand-in for the network between the app and its backends: an HTTP proxy on loopback. CONNECT host:443 is
// tunnelled to the server's own HTTPS listener, and plain absolute-form requests (http://host/path) are passed
// on as they are to its HTTP listener; either way the Host the app named picks the site.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace BackendServer
{
    public sealed class Proxy : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly int _httpsPort;
        private readonly int _httpPort;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();

        public Proxy(int httpsPort, int httpPort)
        {
            _httpsPort = httpsPort;
            _httpPort = httpPort;
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public void Start()
        {
            _listener.Start();
            _ = Task.Run(AcceptAsync);
        }

        private async Task AcceptAsync()
        {
            while (!_stop.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync(_stop.Token);
                }
                catch
                {
                    return;
                }
                _ = Task.Run(() => HandleAsync(client));
            }
        }

        private async Task HandleAsync(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    var (head, rest) = await ReadHeadAsync(stream);
                    if (head == null)
                        return;
                    var text = Encoding.ASCII.GetString(head);
                    var isConnect = text.StartsWith("CONNECT ", StringComparison.OrdinalIgnoreCase);
                    using var upstream = new TcpClient();
                    await upstream.ConnectAsync(IPAddress.Loopback, isConnect ? _httpsPort : _httpPort);
                    var up = upstream.GetStream();
                    if (isConnect)
                    {
                        var reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                        await stream.WriteAsync(reply);
                    }
                    else
                    {
                        // Kestrel takes absolute-form targets itself; the Host header stays the one the app named.
                        await up.WriteAsync(head);
                    }
                    if (rest.Length > 0)
                        await up.WriteAsync(rest);
                    var a = PumpAsync(stream, up, upstream.Client);
                    var b = PumpAsync(up, stream, client.Client);
                    await Task.WhenAny(a, b);
                    await Task.WhenAny(Task.WhenAll(a, b), Task.Delay(2000));
                }
                catch (Exception)
                {
                    // The app or the listener closed the connection.
                }
            }
        }

        private static async Task PumpAsync(Stream from, Stream to, Socket toSocket)
        {
            var buffer = new byte[16384];
            try
            {
                int read;
                while ((read = await from.ReadAsync(buffer)) > 0)
                    await to.WriteAsync(buffer.AsMemory(0, read));
                toSocket.Shutdown(SocketShutdown.Send);
            }
            catch (Exception)
            {
                // Closed on the other side.
            }
        }

        /// <summary>Reads up to the blank line ending the request head; returns the head and the bytes read past it.</summary>
        private static async Task<(byte[] head, byte[] rest)> ReadHeadAsync(Stream stream)
        {
            var buffer = new MemoryStream();
            var chunk = new byte[4096];
            while (buffer.Length < 65536)
            {
                var read = await stream.ReadAsync(chunk);
                if (read == 0)
                    return (null, null);
                buffer.Write(chunk, 0, read);
                var data = buffer.GetBuffer();
                for (var i = 3; i < buffer.Length; i++)
                {
                    if (data[i - 3] == '\r' && data[i - 2] == '\n' && data[i - 1] == '\r' && data[i] == '\n')
                    {
                        var all = buffer.ToArray();
                        return (all[..(i + 1)], all[(i + 1)..]);
                    }
                }
            }
            return (null, null);
        }

        public void Dispose()
        {
            _stop.Cancel();
            _listener.Stop();
        }
    }
}
