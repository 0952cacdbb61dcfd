using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace Cassini {
    /// <summary>
    /// A small web server for one ASP.NET application: it accepts connections on a port, reads each
    /// request whole (Connection: close, one request per connection), and has ASP.NET answer it in the
    /// application's own AppDomain through <see cref="Host"/>.
    /// </summary>
    public class Server {
        private readonly int _port;
        private readonly bool _anyAddress;
        private readonly object _hostLock = new object();
        private Host _host;
        private TcpListener _listener;
        private Thread _acceptThread;
        private volatile bool _running;

        public Server(int port, string virtualPath, string physicalPath) : this(port, virtualPath, physicalPath, false) {
        }

        /// <param name="port">TCP port; 0 takes a free one (read it back from Port after Start).</param>
        /// <param name="anyAddress">listen on every address; otherwise on 127.0.0.1 only.</param>
        public Server(int port, string virtualPath, string physicalPath, bool anyAddress) {
            _port = port;
            _anyAddress = anyAddress;
            VirtualPath = virtualPath;
            PhysicalPath = Path.GetFullPath(physicalPath);
        }

        public string VirtualPath { get; private set; }
        public string PhysicalPath { get; private set; }
        public int Port { get; private set; }

        /// <summary>Raised (on a worker thread) for the server's own events: start, stop, restarts, errors.</summary>
        public event Action<string> Log;

        public void Start() {
            CopyToBin();
            GetHost();
            _listener = new TcpListener(_anyAddress ? IPAddress.Any : IPAddress.Loopback, _port);
            _listener.Start();
            Port = ((IPEndPoint) _listener.LocalEndpoint).Port;
            _running = true;
            _acceptThread = new Thread(AcceptLoop) {IsBackground = true, Name = "Cassini accept"};
            _acceptThread.Start();
            OnLog("Web服务已启动：http://localhost:" + Port + VirtualPath + "  网站目录：" + PhysicalPath);
        }

        public void Stop() {
            if (!_running) return;
            _running = false;
            _listener.Stop();
            lock (_hostLock) {
                if (_host != null) {
                    try { _host.Shutdown(); } catch (Exception) { }
                    _host = null;
                }
            }
            OnLog("Web服务已停止");
        }

        // The new AppDomain loads the host type from <webroot>/bin, so this assembly must be there first.
        private void CopyToBin() {
            string source = typeof(Host).Assembly.Location;
            string bin = Path.Combine(PhysicalPath, "bin");
            string target = Path.Combine(bin, Path.GetFileName(source));
            Directory.CreateDirectory(bin);
            if (File.Exists(target) && SameBytes(source, target)) return;
            File.Copy(source, target, true);
        }

        private static bool SameBytes(string a, string b) {
            byte [] x = File.ReadAllBytes(a), y = File.ReadAllBytes(b);
            if (x.Length != y.Length) return false;
            for (int i = 0; i < x.Length; i++)
                if (x[i] != y[i]) return false;
            return true;
        }

        private Host GetHost() {
            lock (_hostLock) {
                if (_host == null)
                    _host = (Host) ApplicationHost.CreateApplicationHost(typeof(Host), VirtualPath, PhysicalPath);
                return _host;
            }
        }

        private void AcceptLoop() {
            while (_running) {
                Socket socket;
                try {
                    socket = _listener.AcceptSocket();
                } catch (Exception) {
                    if (!_running) return;
                    continue;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(socket));
            }
        }

        private void Serve(Socket socket) {
            try {
                socket.ReceiveTimeout = 30000;
                socket.SendTimeout = 30000;
                byte [] raw = ReadRequest(socket);
                if (raw == null) return;
                IPEndPoint local = (IPEndPoint) socket.LocalEndPoint, remote = (IPEndPoint) socket.RemoteEndPoint;
                byte [] reply = null;
                for (int attempt = 0; reply == null; attempt++) {
                    Host host = GetHost();
                    try {
                        reply = host.Process(raw, local.Address.ToString(), local.Port, remote.Address.ToString(), remote.Port);
                    } catch (Exception e) when (attempt == 0 && (e is AppDomainUnloadedException || e is RemotingException)) {
                        // A change to web.config or bin/ unloads the application's domain: make a new one.
                        lock (_hostLock) {
                            if (_host == host) _host = null;
                        }
                        OnLog("网站程序已重新加载");
                    }
                }
                using (NetworkStream stream = new NetworkStream(socket, false))
                    stream.Write(reply, 0, reply.Length);
                socket.Shutdown(SocketShutdown.Both);
            } catch (SocketException) {
                // The client went away or sent nothing in time: nothing to answer.
            } catch (IOException) {
            } catch (Exception e) {
                OnLog("请求处理出错：" + e.Message);
            } finally {
                socket.Close();
            }
        }

        // Reads the head up to the blank line, then as many body bytes as Content-Length says.
        private static byte [] ReadRequest(Socket socket) {
            MemoryStream data = new MemoryStream();
            byte [] buffer = new byte [16 * 1024];
            int headEnd = -1;
            long total = -1;
            while (total < 0 || data.Length < total) {
                int n = socket.Receive(buffer);
                if (n <= 0) return data.Length > 0 && headEnd >= 0 ? data.ToArray() : null;
                data.Write(buffer, 0, n);
                if (headEnd < 0) {
                    headEnd = FindHeadEnd(data.GetBuffer(), (int) data.Length);
                    if (headEnd < 0) {
                        if (data.Length > 256 * 1024) return null;
                        continue;
                    }
                    string head = Encoding.ASCII.GetString(data.GetBuffer(), 0, headEnd);
                    long length = 0;
                    foreach (string line in head.Split('\n')) {
                        int colon = line.IndexOf(':');
                        if (colon <= 0) continue;
                        string name = line.Substring(0, colon).Trim(), value = line.Substring(colon + 1).Trim();
                        if (name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                            long.TryParse(value, out length);
                        else if (name.Equals("Expect", StringComparison.OrdinalIgnoreCase)
                                 && value.Equals("100-continue", StringComparison.OrdinalIgnoreCase)) {
                            byte [] go = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                            socket.Send(go);
                        }
                    }
                    total = headEnd + length;
                }
            }
            return data.ToArray();
        }

        // Index just after the "\r\n\r\n" (or "\n\n") that ends the head, or -1.
        private static int FindHeadEnd(byte [] b, int length) {
            for (int i = 0; i < length; i++) {
                if (b[i] != '\n') continue;
                if (i + 1 < length && b[i + 1] == '\n') return i + 2;
                if (i + 2 < length && b[i + 1] == '\r' && b[i + 2] == '\n') return i + 3;
            }
            return -1;
        }

        private void OnLog(string text) {
            Action<string> log = Log;
            if (log != null) log(text);
        }
    }

    /// <summary>
    /// Lives in the ASP.NET application's AppDomain (made by ApplicationHost.CreateApplicationHost) and
    /// runs each request through HttpRuntime.
    /// </summary>
    public sealed class Host : MarshalByRefObject {
        // The server keeps this object as long as it runs: no remoting lease.
        public override object InitializeLifetimeService() {
            return null;
        }

        public byte [] Process(byte [] raw, string localAddress, int localPort, string remoteAddress, int remotePort) {
            Request request = new Request(HttpRuntime.AppDomainAppVirtualPath, HttpRuntime.AppDomainAppPath, raw,
                                          localAddress, localPort, remoteAddress, remotePort);
            if (!request.IsValid)
                return Encoding.ASCII.GetBytes("HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
            HttpRuntime.ProcessRequest(request);
            return request.GetResponse(300000);
        }

        public void Shutdown() {
            HostingEnvironment.InitiateShutdown();
        }
    }
}
