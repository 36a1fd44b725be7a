// Stand-in for Ralrevio's web services, which can't be reached from here: sign-in (/challenge,
// /userinfo), presigned uploads (/presign/..., /upload) and software updates (/update/<name>), on
// 127.0.0.1, for RDS.exe started with /service-url. It speaks HTTP/1.1 with keep-alive over a
// TcpListener: Mono's HttpListener refuses the program's bodiless POSTs (no Content-Length) with
// 411. The licence check stays in force: every customer
// is answered as not licensed, and only code in the same process (a test) can mark one licensed
// with License().
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RelayService
{
    public class Account
    {
        public string customer_id;
        public string email;
        public string password;
        public bool cloud_rostering_enabled;
    }

    public class Request
    {
        public string Method;
        public string Path;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body;

        public string Header(string name)
        {
            string value;
            return Headers.TryGetValue(name, out value) ? value : null;
        }
    }

    public class RelayServer : IDisposable
    {
        static readonly string[] UploadFields = { "bucket", "X-Amz-Algorithm", "X-Amz-Credential", "X-Amz-Date", "X-Amz-Security-Token", "Policy", "X-Amz-Signature", "key" };
        static readonly string[] UploadKinds = { "directory", "oneroster", "v2csv", "v3csv" };
        static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        readonly TcpListener listener;
        readonly List<Account> accounts;
        readonly Dictionary<string, Account> tokens = new Dictionary<string, Account>();
        readonly HashSet<string> licensed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public readonly string BaseURL;
        public readonly string UploadFolder;
        public readonly string UpdateFolder;

        public RelayServer(int port, string accountsFile, string uploadFolder, string updateFolder)
        {
            BaseURL = "http://127.0.0.1:" + port;
            accounts = JsonConvert.DeserializeObject<List<Account>>(File.ReadAllText(accountsFile));
            UploadFolder = uploadFolder;
            UpdateFolder = updateFolder;
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        /// <summary>
        /// Marks a customer licensed; nothing outside this process can.
        /// </summary>
        public void License(string customerId)
        {
            lock (licensed)
                licensed.Add(customerId);
        }

        bool IsLicensed(string customerId)
        {
            lock (licensed)
                return customerId != null && licensed.Contains(customerId);
        }

        public void Start()
        {
            listener.Start();
            Thread thread = new Thread(delegate ()
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = listener.AcceptTcpClient();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    new Thread(delegate () { Serve(client); }) { IsBackground = true }.Start();
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                Request request;
                while ((request = ReadRequest(stream)) != null)
                {
                    try
                    {
                        Handle(request, stream);
                    }
                    catch (Exception ex)
                    {
                        Reply(stream, 500, new JObject { ["error"] = ex.Message });
                    }
                }
            }
        }

        /// <summary>
        /// The request line, the headers and a body of Content-Length bytes (none without it); null
        /// when the client has closed the connection.
        /// </summary>
        static Request ReadRequest(NetworkStream stream)
        {
            StringBuilder head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b;
                try
                {
                    b = stream.ReadByte();
                }
                catch (IOException)
                {
                    return null;
                }
                if (b < 0)
                    return null;
                head.Append((char)b);
            }
            string[] lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            string[] requestLine = lines[0].Split(' ');
            Request request = new Request { Method = requestLine[0], Path = requestLine[1].Split('?')[0] };
            foreach (string line in lines.Skip(1))
                request.Headers[line.Substring(0, line.IndexOf(':'))] = line.Substring(line.IndexOf(':') + 1).Trim();

            // This stub reads a body only through Content-Length, so a chunked body arrives as
            // empty, whereas an HTTP/1.1 server has to decode chunked request bodies.
            request.Body = new byte[int.Parse(request.Header("Content-Length") ?? "0")];
            for (int read = 0, n; read < request.Body.Length; read += n)
            {
                n = stream.Read(request.Body, read, request.Body.Length - read);
                if (n == 0)
                    break;
            }
            return request;
        }

        public void Dispose()
        {
            listener.Stop();
        }

        static void Reply(NetworkStream stream, int status, JObject body)
        {
            Reply(stream, status, Encoding.UTF8.GetBytes(body.ToString()));
        }

        static void Reply(NetworkStream stream, int status, byte[] body)
        {
            string reason = ((HttpStatusCode)status).ToString();
            byte[] head = Encoding.ASCII.GetBytes(string.Format("HTTP/1.1 {0} {1}\r\nContent-Type: application/json\r\nContent-Length: {2}\r\n\r\n", status, reason, body.Length));
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
        }

        void Handle(Request request, NetworkStream context)
        {
            string path = request.Path;
            Console.WriteLine("{0} {1}", request.Method, path);

            if (request.Method == "POST" && path == "/challenge")
            {
                if (string.IsNullOrEmpty(request.Header("X-API-Key")))
                {
                    Reply(context, 400, new JObject { ["error"] = "missing X-API-Key" });
                    return;
                }
                JObject data = JObject.Parse(Encoding.UTF8.GetString(request.Body));
                Account account = accounts.FirstOrDefault(x => string.Equals(x.email, (string)data["email"], StringComparison.OrdinalIgnoreCase) && x.password == (string)data["password"]);
                if (account == null)
                    Reply(context, 401, new JObject { ["error"] = "unknown e-mail or wrong password" });
                else if (!IsLicensed((string)data["customerID"]))
                    Reply(context, 403, new JObject { ["error"] = "not licensed" });
                else
                {
                    string token = Guid.NewGuid().ToString("N");
                    lock (tokens)
                        tokens[token] = account;
                    Reply(context, 200, new JObject { ["IdToken"] = token });
                }
            }
            else if (request.Method == "GET" && path == "/userinfo")
            {
                Account account;
                lock (tokens)
                    tokens.TryGetValue(request.Header("Authorization") ?? "", out account);
                if (account == null)
                    Reply(context, 401, new JObject { ["error"] = "unknown token" });
                else
                    Reply(context, 200, new JObject { ["email"] = account.email, ["customer_id"] = account.customer_id, ["cloud_rostering_enabled"] = account.cloud_rostering_enabled });
            }
            else if (request.Method == "POST" && path.StartsWith("/presign/") && UploadKinds.Contains(path.Substring(9)))
            {
                string customerId = request.Header("customerid");
                if (!IsLicensed(customerId))
                {
                    Reply(context, 403, new JObject { ["error"] = "not licensed" });
                    return;
                }
                JObject fields = new JObject();
                foreach (string name in UploadFields)
                    fields[name] = name == "key" ? customerId + "/" + path.Substring(9) + "/" + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") : "stand-in-" + name;
                Reply(context, 200, new JObject { ["s3_location"] = new JObject { ["url"] = BaseURL + "/upload", ["fields"] = fields } });
            }
            else if (request.Method == "POST" && path == "/upload")
            {
                Dictionary<string, string> parts = ReadMultipart(request);
                // Only the presence of the form fields is checked here and their values are
                // written as they come; S3 rejects a POST whose policy or signature does not
                // verify.
                if (parts == null || !UploadFields.All(parts.ContainsKey) || !parts.ContainsKey("file"))
                {
                    Reply(context, 400, new JObject { ["error"] = "missing form fields or file" });
                    return;
                }
                string filename = Path.Combine(UploadFolder, parts["key"]);
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(filename));
                File.WriteAllBytes(filename, Latin1.GetBytes(parts["file"]));
                Reply(context, 204, new byte[0]);
            }
            else if (request.Method == "GET" && path.StartsWith("/update/") && File.Exists(Path.Combine(UpdateFolder, Path.GetFileName(path))))
            {
                Reply(context, 200, File.ReadAllBytes(Path.Combine(UpdateFolder, Path.GetFileName(path))));
            }
            else
            {
                Reply(context, 404, new JObject { ["error"] = "not found" });
            }
        }

        /// <summary>
        /// The parts of a multipart/form-data body by name, each read byte for byte (as Latin-1
        /// text); null when the body is not multipart.
        /// </summary>
        static Dictionary<string, string> ReadMultipart(Request request)
        {
            string contentType = request.Header("Content-Type") ?? "";
            int index = contentType.IndexOf("boundary=");
            if (!contentType.StartsWith("multipart/form-data") || index < 0)
                return null;
            string delimiter = "--" + contentType.Substring(index + 9).Trim('"');

            string text = Latin1.GetString(request.Body);

            Dictionary<string, string> parts = new Dictionary<string, string>();
            foreach (string part in text.Split(new[] { delimiter }, StringSplitOptions.None).Skip(1))
            {
                if (part.StartsWith("--"))
                    break;
                int headersEnd = part.IndexOf("\r\n\r\n");
                if (headersEnd < 0)
                    continue;
                string headers = part.Substring(0, headersEnd);
                int nameStart = headers.IndexOf("name=\"") + 6;
                string name = headers.Substring(nameStart, headers.IndexOf('"', nameStart) - nameStart);
                string content = part.Substring(headersEnd + 4);
                parts[name] = content.EndsWith("\r\n") ? content.Substring(0, content.Length - 2) : content;
            }
            return parts;
        }

        /// <summary>
        /// RelayService.exe PORT [ACCOUNTS [UPLOAD-FOLDER [UPDATE-FOLDER]]]
        /// </summary>
        public static void Main(string[] args)
        {
            string here = AppDomain.CurrentDomain.BaseDirectory;
            string folder = Path.Combine(Path.GetTempPath(), "RelayService");
            RelayServer server = new RelayServer(int.Parse(args[0]),
                args.Length > 1 ? args[1] : Path.Combine(here, "accounts.json"),
                args.Length > 2 ? args[2] : Path.Combine(folder, "uploads"),
                args.Length > 3 ? args[3] : Path.Combine(folder, "updates"));
            server.Start();
            Console.WriteLine("Ralrevio services stand-in on {0}; uploads in {1}, updates from {2}; no customer is licensed", server.BaseURL, server.UploadFolder, server.UpdateFolder);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
