/*
 * Carries one HTTP request between a socket server and ASP.NET. The constructor parses the raw
 * bytes into verb, paths, query, headers and body, and the caller checks IsValid. ASP.NET then
 * reads the request through the overrides and writes status, headers and body into memory here.
 * EndOfRequest releases GetResponse, which assembles the reply bytes. Nothing reaches the client
 * before that, so a reply always goes out whole, with one Content-Length and Connection: close.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace Cassini {
    /// <summary>
    /// One HTTP request, read whole from its raw bytes, as ASP.NET sees it; the reply is kept in memory
    /// and given back as raw bytes by GetResponse once ASP.NET has ended the request.
    /// </summary>
    internal class Request : SimpleWorkerRequest {
        private readonly string _appVirtualPath;     // "/" or "/app"
        /// <summary>
        /// The constructor guarantees the trailing separator, so MapPath can append a relative path
        /// directly.
        /// </summary>
        private readonly string _appPhysicalPath;    // ends with the directory separator
        private readonly string _localAddress, _remoteAddress;
        private readonly int _localPort, _remotePort;

        /// <summary>
        /// These defaults stay in place when the request line is missing or malformed.
        /// </summary>
        private string _verb = "GET", _rawUrl = "/";
        private string _path = "/", _filePath = "/", _pathInfo = "", _query = "";
        /// <summary>
        /// Indexed by HttpWorkerRequest's known-header numbers; a slot stays null until that header
        /// arrives.
        /// </summary>
        private readonly string [] _knownHeaders = new string [RequestHeaderMaximum];
        private readonly List<string []> _unknownHeaders = new List<string []>();
        private byte [] _body = new byte [0];

        private int _status = 200;
        private string _statusText = "OK";
        private readonly StringBuilder _headers = new StringBuilder();
        private readonly MemoryStream _output = new MemoryStream();
        /// <summary>
        /// Set by EndOfRequest and waited on by GetResponse; it starts unset.
        /// </summary>
        private readonly ManualResetEvent _ended = new ManualResetEvent(false);

        public Request(string appVirtualPath, string appPhysicalPath, byte [] raw,
                       string localAddress, int localPort, string remoteAddress, int remotePort)
            : base(appVirtualPath, appPhysicalPath, "", "", null) {
            _appVirtualPath = appVirtualPath;
            _appPhysicalPath = appPhysicalPath.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? appPhysicalPath : appPhysicalPath + Path.DirectorySeparatorChar;
            _localAddress = localAddress;
            _localPort = localPort;
            _remoteAddress = remoteAddress;
            _remotePort = remotePort;
            Parse(raw);
        }

        // A bad request line gives false; the caller answers 400 without calling ASP.NET.
        public bool IsValid { get; private set; }

        private void Parse(byte [] raw) {
            ByteParser parser = new ByteParser(raw);
            ByteString line = parser.ReadLine();
            // Each early return in Parse leaves IsValid false.
            if (line == null) return;
            // For "GET /app/a.aspx?x=1 HTTP/1.1" the parts are GET, the URL and the version, which
            // is not used.
            string [] parts = line.GetString().Split(new [] {' '}, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2) return;
            _verb = parts[0].ToUpperInvariant();
            _rawUrl = parts[1];

            // "/a/b.aspx?x=1&y" gives rawPath "/a/b.aspx" and _query "x=1&y"; the query is not
            // decoded.
            int q = _rawUrl.IndexOf('?');
            string rawPath = q < 0 ? _rawUrl : _rawUrl.Substring(0, q);
            _query = q < 0 ? "" : _rawUrl.Substring(q + 1);
            // Browsers send Chinese names %-encoded as UTF-8; '+' stays '+' in a path.
            _path = Uri.UnescapeDataString(rawPath).Replace('\\', '/');
            // Checked after decoding, so an encoded "%2E%2E" counts as ".." and the request stays
            // invalid.
            if (!_path.StartsWith("/") || _path.Contains("..") || _path.Contains("//")) return;
            // ASP.NET has no default document.
            if (_path.EndsWith("/")) {
                _path += "default.aspx";
                // The raw URL is rebuilt so ASP.NET sees the same default page, with the query
                // kept.
                _rawUrl = _path + (q < 0 ? "" : "?" + _query);
            }
            // "/a/page.aspx/more" is page "/a/page.aspx" with PathInfo "/more"; any other path is a file path.
            _filePath = _path;
            // The extensions are tried in this order and the first found wins; i + ext.Length - 1
            // keeps the extension and drops its slash, so "/a/page.aspx/more" splits at 12 into
            // "/a/page.aspx" and "/more".
            foreach (string ext in new [] {".aspx/", ".asmx/", ".ashx/"}) {
                int i = _path.IndexOf(ext, StringComparison.OrdinalIgnoreCase);
                if (i >= 0) {
                    _filePath = _path.Substring(0, i + ext.Length - 1);
                    _pathInfo = _path.Substring(_filePath.Length);
                    break;
                }
            }

            // Header lines run until the blank line or the end of the data.
            for (line = parser.ReadLine(); line != null && !line.IsEmpty; line = parser.ReadLine()) {
                string h = line.GetString();
                int colon = h.IndexOf(':');
                // A line without a colon, or one starting with a colon, has no name and is
                // skipped.
                if (colon <= 0) continue;
                string name = h.Substring(0, colon).Trim(), value = h.Substring(colon + 1).Trim();
                int index = GetKnownRequestHeaderIndex(name);
                if (index >= 0)
                    _knownHeaders[index] = _knownHeaders[index] == null ? value
                        : _knownHeaders[index] + (index == HeaderCookie ? "; " : ", ") + value;
                else
                    _unknownHeaders.Add(new [] {name, value});
            }
            // The body is every byte after the header block, whatever the Content-Length header
            // says.
            int start = parser.CurrentOffset;
            _body = new byte [raw.Length - start];
            Buffer.BlockCopy(raw, start, _body, 0, _body.Length);
            IsValid = true;
        }

        // The whole reply: status line, headers (every one ASP.NET sent, each Set-Cookie too), body.
        public byte [] GetResponse(int timeoutMs) {
            // The result of the wait is ignored: after a timeout, the reply is built from whatever
            // status, headers and body exist so far.
            _ended.WaitOne(timeoutMs);
            StringBuilder head = new StringBuilder();
            head.Append("HTTP/1.1 ").Append(_status).Append(' ').Append(_statusText).Append("\r\n");
            head.Append("Server: dorvaRen\r\n");
            head.Append(_headers);
            // Content-Length and Connection are always written here, which is why AddHeader drops
            // ASP.NET's own copies.
            head.Append("Content-Length: ").Append(_output.Length).Append("\r\n");
            head.Append("Connection: close\r\n\r\n");
            // The header text is encoded as UTF-8, so non-ASCII header values go out as UTF-8
            // bytes.
            byte [] h = Encoding.UTF8.GetBytes(head.ToString());
            byte [] all = new byte [h.Length + _output.Length];
            Buffer.BlockCopy(h, 0, all, 0, h.Length);
            // GetBuffer can be longer than the written data, so only _output.Length bytes are
            // copied.
            Buffer.BlockCopy(_output.GetBuffer(), 0, all, h.Length, (int) _output.Length);
            return all;
        }

        // --- the request, as ASP.NET asks for it ---
        public override string GetHttpVerbName() { return _verb; }
        // Mono's HttpResponse chunks the body of an HTTP/1.1 request when a page flushes early, and leaves
        // the chunk framing out of unbuffered writes. The reply is buffered whole and sent with its own
        // Content-Length, so ASP.NET is told HTTP/1.0 and never chunks.
        public override string GetHttpVersion() { return "HTTP/1.0"; }
        public override string GetProtocol() { return "http"; }
        public override bool IsSecure() { return false; }
        public override string GetRawUrl() { return _rawUrl; }
        public override string GetUriPath() { return _path; }
        public override string GetFilePath() { return _filePath; }
        public override string GetPathInfo() { return _pathInfo; }
        public override string GetQueryString() { return _query; }
        public override byte [] GetQueryStringRawBytes() { return Encoding.UTF8.GetBytes(_query); }
        public override string GetAppPath() { return _appVirtualPath; }
        public override string GetAppPathTranslated() { return _appPhysicalPath; }
        /// <summary>
        /// Goes through MapPath, so a file path outside the application prefix is still placed
        /// under the physical root.
        /// </summary>
        public override string GetFilePathTranslated() { return MapPath(_filePath); }

        public override string MapPath(string virtualPath) {
            // With app "/app" and root "C:\site\", "/app/x/y.aspx" becomes "C:\site\x\y.aspx"; the
            // prefix test ignores case, and a null path maps to the root itself.
            string rel = virtualPath ?? "";
            if (rel.StartsWith(_appVirtualPath, StringComparison.OrdinalIgnoreCase))
                rel = rel.Substring(_appVirtualPath.Length);
            rel = rel.TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
            return _appPhysicalPath + rel;
        }

        public override string GetLocalAddress() { return _localAddress; }
        public override int GetLocalPort() { return _localPort; }
        public override string GetRemoteAddress() { return _remoteAddress; }
        public override int GetRemotePort() { return _remotePort; }
        public override string GetRemoteName() { return _remoteAddress; }

        public override string GetServerName() {
            string host = _knownHeaders[HeaderHost];
            // No Host header gives "localhost".
            if (string.IsNullOrEmpty(host)) return "localhost";
            int colon = host.LastIndexOf(':');
            // "localhost:8080" gives "localhost" and "[::1]:80" gives "[::1]", while a bare
            // "[::1]" is kept because it ends with "]".
            return colon > 0 && !host.EndsWith("]") ? host.Substring(0, colon) : host;
        }

        /// <summary>
        /// Null for any known header the request did not carry.
        /// </summary>
        public override string GetKnownRequestHeader(int index) { return _knownHeaders[index]; }

        public override string GetUnknownRequestHeader(string name) {
            // Names compare case-insensitively, and the first match wins when a name repeats.
            foreach (string [] h in _unknownHeaders)
                if (string.Equals(h[0], name, StringComparison.OrdinalIgnoreCase)) return h[1];
            return null;
        }

        public override string [][] GetUnknownRequestHeaders() { return _unknownHeaders.ToArray(); }

        // The body was read whole before the request was handed over (postbacks, ajax posts).
        public override byte [] GetPreloadedEntityBody() { return _body; }
        public override int GetPreloadedEntityBodyLength() { return _body.Length; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override int GetTotalEntityBodyLength() { return _body.Length; }
        /// <summary>
        /// Always 0: the whole body was preloaded, so there is nothing more to read.
        /// </summary>
        public override int ReadEntityBody(byte [] buffer, int size) { return 0; }
        public override int ReadEntityBody(byte [] buffer, int offset, int size) { return 0; }

        // --- the reply ---
        public override void SendStatus(int statusCode, string statusDescription) {
            // Each call overwrites the last, so the final status wins.
            _status = statusCode;
            _statusText = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value) {
            AddHeader(GetKnownResponseHeaderName(index), value);
        }

        public override void SendUnknownResponseHeader(string name, string value) {
            AddHeader(name, value);
        }

        private void AddHeader(string name, string value) {
            // The whole reply is buffered and sent with its own Content-Length: an unbuffered page's
            // chunked Transfer-Encoding would not match the body.
            if (string.Equals(name, "Connection", StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, "Content-Length", StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, "Transfer-Encoding", StringComparison.OrdinalIgnoreCase)) return;
            // All other headers, repeats included, are kept in the order ASP.NET sent them.
            _headers.Append(name).Append(": ").Append(value).Append("\r\n");
        }

        public override void SendResponseFromMemory(byte [] data, int length) {
            _output.Write(data, 0, length);
        }

        public override void SendResponseFromMemory(IntPtr data, int length) {
            // Copies the unmanaged bytes into a managed array before buffering them.
            byte [] copy = new byte [length];
            Marshal.Copy(data, copy, 0, length);
            _output.Write(copy, 0, length);
        }

        public override void SendResponseFromFile(string filename, long offset, long length) {
            // FileShare.ReadWrite lets the file be served while another process has it open for
            // writing.
            using (FileStream f = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                CopyRange(f, offset, length);
        }

        public override void SendResponseFromFile(IntPtr handle, long offset, long length) {
            // ownsHandle is false, so disposing the stream leaves the caller's handle open.
            using (FileStream f = new FileStream(new Microsoft.Win32.SafeHandles.SafeFileHandle(handle, false), FileAccess.Read))
                CopyRange(f, offset, length);
        }

        private void CopyRange(FileStream f, long offset, long length) {
            // A negative length means up to the end of the file: offset 100 in a 1000-byte file
            // sends 900 bytes.
            if (length < 0) length = f.Length - offset;
            f.Seek(offset, SeekOrigin.Begin);
            byte [] buffer = new byte [64 * 1024];
            int n;
            // Copies in 64 KB pieces and stops early if the file ends before length is used up.
            while (length > 0 && (n = f.Read(buffer, 0, (int) Math.Min(buffer.Length, length))) > 0) {
                _output.Write(buffer, 0, n);
                length -= n;
            }
        }

        /// <summary>
        /// Nothing goes to the socket until GetResponse, so headers are never reported as sent, and
        /// flushing has nothing to do.
        /// </summary>
        public override bool HeadersSent() { return false; }
        public override bool IsClientConnected() { return true; }
        public override void FlushResponse(bool finalFlush) { }
        public override void CloseConnection() { }
        /// <summary>
        /// Releases the wait in GetResponse.
        /// </summary>
        public override void EndOfRequest() { _ended.Set(); }
    }
}
