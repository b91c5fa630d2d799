// A stand-in for the location server: it answers the client's LLP requests (HTTP POSTs of
// '#'-separated tokens) from its own data files, and serves the sound pack and images by GET.
//
//     mono LlpServer.exe <port> [dataDir]
//
// It listens on 127.0.0.1 only. dataDir defaults to the data/ folder next to LlpServer.csproj.
// Nothing the client reads is written in this file: resources, accounts, flags and texts come from
// the data folder (see data/README.txt), everything else is taken from the request. There is no
// billing here: an account is paid only if its flags in data/accounts.txt say so.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;

namespace LlpStandIn
{
    /// <summary>
    /// One LLP request body: the RQMR header tokens and the tokens of the main request.
    /// </summary>
    class LlpRequest
    {
        public string[] Header = new string[0];
        public string Type = "";
        public string[] Body = new string[0];
        public string Text = "";

        /// <summary>
        /// RQMR token i (see llp.md section 2), "" when the header is shorter.
        /// </summary>
        public string Field(int i)
        {
            return i < Header.Length ? Header[i] : "";
        }

        public string Msisdn { get { return Field(5); } }
        public string User { get { return Field(6); } }
        public string Password { get { return Field(7); } }
        public string SessionId { get { return Field(14); } }

        /// <summary>
        /// Splits the body on "$$": the RQMR section is the header, RQAP is ignored, and the first
        /// other section is the main request.
        /// </summary>
        public static LlpRequest parse(string body)
        {
            LlpRequest rq = new LlpRequest();
            foreach (string section in body.Split(new[] { "$$" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] tokens = section.Split('#');
                if (tokens[0] == "RQMR")
                {
                    rq.Header = tokens;
                }
                else if (tokens[0] != "RQAP" && rq.Type == "")
                {
                    rq.Type = tokens[0];
                    rq.Body = tokens;
                    rq.Text = section;
                }
            }
            return rq;
        }
    }

    /// <summary>
    /// A line of accounts.txt: user, password, LoginItem flags and an optional time to re-register.
    /// </summary>
    class Account
    {
        public string User;
        public string Password;
        public string Flags;
        public string Reregister = "";
    }

    /// <summary>
    /// The exchange being answered: the request and the sign-in that RSMR/RSSE report. The header's
    /// user and password are used unless the handler signs in with others (RQAT).
    /// </summary>
    class Exchange
    {
        public LlpRequest Request;
        public string User;
        public string Password;
        public Account Account;
        public bool Matched;
    }

    partial class LlpServer
    {
        private readonly int port;
        private readonly string dataDir;
        private readonly byte[] soundTar;
        private readonly HashSet<string> sessions = new HashSet<string>();
        private readonly object fileLock = new object();

        /// <summary>
        /// Main request type -> method that returns its answer section. Adding a request type is
        /// one method and one line here.
        /// </summary>
        private readonly Dictionary<string, Func<Exchange, string>> handlers;

        public LlpServer(int port, string dataDir)
        {
            this.port = port;
            this.dataDir = dataDir;
            soundTar = buildTar(Path.Combine(dataDir, "sounds"));
            handlers = new Dictionary<string, Func<Exchange, string>>
            {
                { "RQRS", answerResources },
                { "RQAT", answerLogin },
                { "RQRP", answerReports },
                { "RQPV", answerProvisioning },
                { "RQII", answerInfo },
            };
            addMapHandlers();
            addGeocodeHandlers();
            addRouteHandlers();
            addPlacesHandlers();
            addWeatherHandlers();
            addSpeedTrapHandlers();
        }

        // Each part of the server (its own LlpServer.*.cs file) adds its request types to handlers
        // and its RQII kinds to infoHandlers.
        partial void addMapHandlers();
        partial void addGeocodeHandlers();
        partial void addRouteHandlers();
        partial void addPlacesHandlers();
        partial void addWeatherHandlers();
        partial void addSpeedTrapHandlers();

        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: mono LlpServer.exe <port> [dataDir]");
                return 2;
            }
            string dataDir = args.Length > 1 ? args[1] : defaultDataDir();
            LlpServer server = new LlpServer(int.Parse(args[0]), Path.GetFullPath(dataDir));
            server.run();
            return 0;
        }

        /// <summary>
        /// The project's data folder, recorded in the assembly at build time.
        /// </summary>
        internal static string defaultDataDir()
        {
            foreach (AssemblyMetadataAttribute a in typeof(LlpServer).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>())
            {
                if (a.Key == "DataDir")
                {
                    return a.Value;
                }
            }
            return "data";
        }

        internal void run()
        {
            loadAccounts();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("LLP stand-in on http://127.0.0.1:" + port + "/ with data " + dataDir);
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => serve(ctx));
            }
        }

        private void serve(HttpListenerContext ctx)
        {
            try
            {
                if (ctx.Request.HttpMethod == "POST")
                {
                    servePost(ctx);
                }
                else
                {
                    serveGet(ctx);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e);
                try
                {
                    reply(ctx, 500, Encoding.UTF8.GetBytes(e.Message));
                }
                catch (Exception)
                {
                }
            }
        }

        private void servePost(HttpListenerContext ctx)
        {
            string body;
            using (StreamReader r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
            {
                body = r.ReadToEnd();
            }
            LlpRequest rq = LlpRequest.parse(body);
            Func<Exchange, string> handler;
            if (rq.Header.Length == 0 || !handlers.TryGetValue(rq.Type, out handler))
            {
                Console.WriteLine("POST " + (rq.Type == "" ? "(no request)" : rq.Type) + " -> 501 no handler");
                reply(ctx, 501, Encoding.UTF8.GetBytes("no handler for " + rq.Type));
                return;
            }
            Exchange ex = new Exchange { Request = rq };
            signIn(ex, rq.User, rq.Password);
            string main = handler(ex);
            string session = sessionFor(rq.SessionId);
            string answer = "$$RSMR#1#" + enc(rq.Msisdn) + "#" + enc(ex.User) + "#" + enc(ex.Password) + "#0#0#1#"
                + session + "#0#" + enc(ex.Account.Reregister) + "#"
                + "$$RSSE#0#0#" + ex.Account.Flags + "#"
                + "$$RSAP#0#0#"
                // The client's tokenizer takes empty tokens at the very end for the end of the
                // reply (no more tokens), so a main section ending in empty fields gets a closing
                // "$$" after them. Not always: the RSGO parser reads on when any byte follows.
                + "$$" + main + (main.EndsWith("##") ? "$$" : "");
            Console.WriteLine("POST " + rq.Text.Substring(0, Math.Min(rq.Text.Length, 100)).Replace("\n", " ")
                + " [user '" + rq.User + "' flags " + ex.Account.Flags + "]");
            ctx.Response.Headers.Add("Cookie", "LNSessionID=" + session);
            reply(ctx, 200, answerBytes(answer));
        }

        /// <summary>
        /// GET &lt;base&gt;/sounds/&lt;deviceId&gt;/&lt;lang&gt;/sounds.tar gives the sound pack of that voice
        /// language (data/sounds/&lt;lang&gt;/ when there is such a folder, else data/sounds/);
        /// /images/&lt;file&gt; gives a file of data/images.
        /// </summary>
        private void serveGet(HttpListenerContext ctx)
        {
            string path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath);
            byte[] data = null;
            if (path.StartsWith("/sounds/") && path.EndsWith("/sounds.tar"))
            {
                string[] parts = path.Split('/');
                string langDir = Path.Combine(dataDir, "sounds", parts[parts.Length - 2]);
                data = !parts[parts.Length - 2].StartsWith(".") && Directory.Exists(langDir) ? buildTar(langDir) : soundTar;
            }
            else if (path.StartsWith("/images/") && !path.Contains(".."))
            {
                string file = Path.Combine(dataDir, "images", path.Substring("/images/".Length));
                if (File.Exists(file))
                {
                    data = File.ReadAllBytes(file);
                }
            }
            Console.WriteLine("GET " + path + (data == null ? " -> 404" : " -> " + data.Length + " bytes"));
            reply(ctx, data == null ? 404 : 200, data ?? new byte[0]);
        }

        private static void reply(HttpListenerContext ctx, int status, byte[] data)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.OutputStream.Close();
        }

        /// <summary>
        /// Keeps a session id this server gave out; any other (the client's "none yet" value or an
        /// id from an earlier run) is replaced by a new one.
        /// </summary>
        private string sessionFor(string sent)
        {
            lock (sessions)
            {
                if (sessions.Contains(sent))
                {
                    return sent;
                }
                string id = Guid.NewGuid().ToString("N").Substring(0, 12);
                sessions.Add(id);
                return id;
            }
        }

        // ---------------------------------------------------------------- accounts

        /// <summary>
        /// Reads data/accounts.txt: "user password flags [timeToReregister]" lines, '#' comments.
        /// The line with user "*" answers every request without a matching user and password.
        /// </summary>
        private List<Account> loadAccounts()
        {
            List<Account> list = new List<Account>();
            foreach (string line in File.ReadAllLines(Path.Combine(dataDir, "accounts.txt"), Encoding.UTF8))
            {
                string t = line.Trim();
                if (t.Length == 0 || t.StartsWith("#"))
                {
                    continue;
                }
                string[] f = t.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                list.Add(new Account { User = f[0], Password = f[1], Flags = f[2], Reregister = f.Length > 3 ? f[3] : "" });
            }
            if (!list.Any(a => a.User == "*"))
            {
                throw new InvalidDataException("accounts.txt needs a line for user * (flags for a refused sign-in)");
            }
            return list;
        }

        private void signIn(Exchange ex, string user, string password)
        {
            List<Account> accounts = loadAccounts();
            ex.User = user;
            ex.Password = password;
            ex.Account = accounts.FirstOrDefault(a => a.User != "*" && a.User == user && a.Password == password);
            ex.Matched = ex.Account != null;
            if (ex.Account == null)
            {
                ex.Account = accounts.First(a => a.User == "*");
            }
        }

        // ---------------------------------------------------------------- request types

        /// <summary>
        /// RQRS#n#(id#key#)*n -> RSRS#n#, then per resource [filler#]id#1#data#. Every id is
        /// answered from the data files (missing.txt when there is no file for it). The language of
        /// the request (RQMR field 3) is added to the key as _&lt;lang&gt;, so a file named for it
        /// (e.g. 11.DICTIONARY_de.txt) answers that language.
        /// </summary>
        private string answerResources(Exchange ex)
        {
            string[] t = ex.Request.Body;
            int n = int.Parse(t[1]);
            StringBuilder sb = new StringBuilder("RSRS#" + n + "#");
            for (int i = 0; i < n; i++)
            {
                int id = int.Parse(t[2 + 2 * i]);
                string key = 3 + 2 * i < t.Length ? t[3 + 2 * i] : "";
                if (i > 0)
                {
                    sb.Append("0#");
                }
                sb.Append(id).Append("#1#").Append(enc(resource(id, key + "_" + ex.Request.Field(3)))).Append("#");
            }
            return sb.ToString();
        }

        /// <summary>
        /// RQAT#1#reqId#prov##grid#datum##user#pass### signs in with the body's user and password:
        /// RSAT#0#0#1#flags# for an account of accounts.txt, RSAT#0#0#0# otherwise.
        /// </summary>
        private string answerLogin(Exchange ex)
        {
            string[] t = ex.Request.Body;
            signIn(ex, t.Length > 8 ? t[8] : "", t.Length > 9 ? t[9] : "");
            return ex.Matched ? "RSAT#0#0#1#" + ex.Account.Flags + "#" : "RSAT#0#0#0#";
        }

        /// <summary>
        /// RQRP#n#1#report#2#report... : the reports are appended to data/reports.txt and all n are
        /// accepted (RSRP#n#, then per report id#1#0#0#).
        /// </summary>
        private string answerReports(Exchange ex)
        {
            int n = int.Parse(ex.Request.Body[1]);
            lock (fileLock)
            {
                File.AppendAllText(Path.Combine(dataDir, "reports.txt"),
                    DateTime.Now.ToString("s") + " " + ex.User + " " + ex.Request.Text + "\n", new UTF8Encoding(false));
            }
            StringBuilder sb = new StringBuilder("RSRP#" + n + "#");
            for (int i = 1; i <= n; i++)
            {
                sb.Append(i).Append("#1#0#0#");
            }
            return sb.ToString();
        }

        /// <summary>
        /// RQPV (subscribe to the paid turn-by-turn service): there is no billing here, so it is
        /// always refused with the error of data/provisioning.txt: RSPV#0#0#0#description#major#minor#.
        /// </summary>
        private string answerProvisioning(Exchange ex)
        {
            Dictionary<string, string> p = readKeyValues(Path.Combine(dataDir, "provisioning.txt"));
            return "RSPV#0#0#0#" + enc(p["description"]) + "#" + p["major"] + "#" + p["minor"] + "#";
        }

        // ---------------------------------------------------------------- data files

        /// <summary>
        /// The text of resource id for the key sent (which may carry suffixes such as _1, _en or
        /// _G1000): among data/resources/&lt;id&gt;.txt and &lt;id&gt;.&lt;NAME&gt;.txt the file whose NAME is the
        /// longest start of the key wins (&lt;id&gt;.txt counts as an empty NAME); missing.txt if none.
        /// </summary>
        private string resource(int id, string key)
        {
            string dir = Path.Combine(dataDir, "resources");
            string best = Path.Combine(dir, "missing.txt");
            int bestLength = -1;
            foreach (string file in Directory.GetFiles(dir, id + "*.txt"))
            {
                string name = Path.GetFileNameWithoutExtension(file);
                string suffix = name == id.ToString() ? "" : name.StartsWith(id + ".") ? name.Substring(id.ToString().Length + 1) : null;
                if (suffix != null && key.StartsWith(suffix, StringComparison.Ordinal) && suffix.Length > bestLength)
                {
                    best = file;
                    bestLength = suffix.Length;
                }
            }
            return File.ReadAllText(best, Encoding.UTF8).Replace("\r", "").TrimEnd('\n').Replace("{port}", port.ToString());
        }

        private static Dictionary<string, string> readKeyValues(string file)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
            {
                int eq = line.IndexOf('=');
                if (!line.StartsWith("#") && eq > 0)
                {
                    d[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            return d;
        }

        /// <summary>
        /// A value as one LLP token: '#' is written as "&amp;dz;", which the client turns back.
        /// </summary>
        private static string enc(string value)
        {
            return (value ?? "").Replace("#", "&dz;");
        }

        private const char BINARY_START = '\uE000';
        private const char BINARY_END = '\uE001';

        /// <summary>
        /// Raw bytes (an image) inside a reply section: kept as base64 between two private-use marks
        /// until answerBytes writes the reply.
        /// </summary>
        private static string binary(byte[] data)
        {
            return BINARY_START + Convert.ToBase64String(data) + BINARY_END;
        }

        /// <summary>
        /// The reply as sent: UTF-8 text, with each binary() block written as its raw bytes.
        /// </summary>
        private static byte[] answerBytes(string answer)
        {
            MemoryStream bytes = new MemoryStream();
            string[] parts = answer.Split(BINARY_START, BINARY_END);
            for (int i = 0; i < parts.Length; i++)
            {
                byte[] b = (i % 2 == 0) ? Encoding.UTF8.GetBytes(parts[i]) : Convert.FromBase64String(parts[i]);
                bytes.Write(b, 0, b.Length);
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// A ustar archive of the files in dir, each at the archive root, as the client extracts it
        /// into its sounds folder and then plays &lt;folder&gt;001.amr and so on.
        /// </summary>
        private static byte[] buildTar(string dir)
        {
            MemoryStream tar = new MemoryStream();
            string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0];
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                byte[] data = File.ReadAllBytes(file);
                byte[] header = new byte[512];
                putField(header, 0, 100, Path.GetFileName(file));
                putField(header, 100, 8, "0000644");
                putField(header, 108, 8, "0000000");
                putField(header, 116, 8, "0000000");
                putField(header, 124, 12, Convert.ToString(data.Length, 8).PadLeft(11, '0'));
                putField(header, 136, 12, Convert.ToString(new DateTimeOffset(File.GetLastWriteTimeUtc(file)).ToUnixTimeSeconds(), 8).PadLeft(11, '0'));
                header[156] = (byte)'0';
                putField(header, 257, 6, "ustar");
                putField(header, 263, 2, "00");
                for (int i = 148; i < 156; i++)
                {
                    header[i] = (byte)' ';
                }
                int sum = header.Sum(b => (int)b);
                putField(header, 148, 8, Convert.ToString(sum, 8).PadLeft(6, '0') + "\0 ");
                tar.Write(header, 0, 512);
                tar.Write(data, 0, data.Length);
                tar.Write(new byte[(512 - data.Length % 512) % 512], 0, (512 - data.Length % 512) % 512);
            }
            tar.Write(new byte[1024], 0, 1024);
            return tar.ToArray();
        }

        private static void putField(byte[] header, int offset, int size, string value)
        {
            byte[] b = Encoding.ASCII.GetBytes(value);
            Array.Copy(b, 0, header, offset, Math.Min(b.Length, size));
        }
    }
}
