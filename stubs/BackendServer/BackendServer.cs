// Stands in for the IXLANO backend web service, which cannot be had: sign-in (login, resend
// verification, forgot password), game categories, the game list with the app version record,
// feedback, analytics events and the rollback installer download. It binds 127.0.0.1 only.
// Every JSON answer is the envelope the app's ResponseReturn reads
// {status, code, msg, version, data, appversion}, where data and appversion are JSON text encrypted
// with the scheme of IXLANO.Api.Crypto (AES-256-CBC, PKCS7, base64, the project's fixed key and IV).
// The data folder holds accounts.json and games.json (read on every request, so edits apply at
// once), dl/ (files served under /dl/), and what it records: feedback/*.json, analytics.log and
// outbox.log (the mails it would send).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace BackendStandIn
{
    public class BackendServer : IDisposable
    {
        static readonly byte[] key = Encoding.ASCII.GetBytes("IXLANO-local-backend-aes256-key!");
        static readonly byte[] iv = Encoding.ASCII.GetBytes("IXLANO-local-iv!");
        static readonly JsonDocumentOptions readOptions = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
        static readonly string[] feedbackFields = { "name", "email", "product_id", "product_version", "answer_one", "answer_two", "answer_three",
            "answer_four", "answer_five", "answer_six", "answer_seven", "answer_eight", "answer_nine", "answer_ten" };
        const string version = "1.0";

        readonly HttpListener listener = new HttpListener();
        readonly object fileLock = new object();
        readonly string dataFolder;

        public int port { get; }

        public BackendServer(int port, string dataFolder)
        {
            this.port = port;
            this.dataFolder = dataFolder;
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public BackendServer Start()
        {
            listener.Start();
            new Thread(acceptLoop) { IsBackground = true, Name = "BackendServer" }.Start();
            return this;
        }

        public void Dispose()
        {
            listener.Close();
        }

        void acceptLoop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => handle(context));
            }
        }

        void handle(HttpListenerContext context)
        {
            JsonObject reply;
            try
            {
                string path = context.Request.Url.AbsolutePath.TrimEnd('/');
                if (path.StartsWith("/dl/"))
                {
                    sendFile(context, path.Substring(4));
                    return;
                }
                JsonObject body = readBody(context.Request);
                switch (path)
                {
                    case "/api/login": reply = login(body); break;
                    case "/api/resend-verification": reply = resendVerification(body); break;
                    case "/api/forgot-password": reply = forgotPassword(body); break;
                    case "/api/categories": reply = envelope(Codes.OK, "Categories", readData("games.json")["categories"]); break;
                    case "/api/games": reply = games(); break;
                    case "/api/feedback": reply = feedback(body); break;
                    case "/api/analytics": reply = analytics(body); break;
                    default: reply = envelope(Codes.NOT_FOUND, "Not found: " + path); break;
                }
            }
            catch (JsonException ex)
            {
                reply = envelope(Codes.BAD_REQUEST, "Bad request: " + ex.Message);
            }
            catch (Exception ex)
            {
                reply = envelope(Codes.INTERNAL_SERVER_ERROR, ex.Message);
            }
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(reply.ToJsonString());
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception) { }
        }

        #region sign-in

        JsonObject login(JsonObject body)
        {
            JsonObject account = findAccount(text(body, "email"));
            if (account == null || text(account, "password") != text(body, "password"))
                return envelope(Codes.notAuthorizedCode, "Invalid email or password");
            if (text(account, "email_verified_at") == null)
                return envelope(Codes.accountNotVerifiedCode, "Your account is not verified. Please verify your email address.");
            if (account["status"]?.GetValue<int>() != 1)
                return envelope(Codes.accountInactiveCode, "Your account is inactive");

            JsonObject user = (JsonObject)account.DeepClone();
            user.Remove("password");
            user["token"] = Guid.NewGuid().ToString("N");
            return envelope(Codes.success, "Login successful", user);
        }

        JsonObject resendVerification(JsonObject body)
        {
            JsonObject account = findAccount(text(body, "email"));
            if (account == null)
                return envelope(Codes.notAuthorizedCode, "No account with this email address");
            if (text(account, "email_verified_at") != null)
                return envelope(Codes.errorCode, "Your account is already verified");
            sendMail("verification", text(account, "email"));
            return envelope(Codes.success, "A verification email has been sent to " + text(account, "email"));
        }

        JsonObject forgotPassword(JsonObject body)
        {
            JsonObject account = findAccount(text(body, "email"));
            if (account == null)
                return envelope(Codes.notAuthorizedCode, "No account with this email address");
            sendMail("password-reset", text(account, "email"));
            return envelope(Codes.success, "A password reset link has been sent to " + text(account, "email"));
        }

        JsonObject findAccount(string email)
        {
            return readData("accounts.json").AsArray().OfType<JsonObject>()
                .FirstOrDefault(a => email != null && string.Equals(text(a, "email"), email, StringComparison.OrdinalIgnoreCase));
        }

        void sendMail(string kind, string email)
        {
            append("outbox.log", $"{DateTime.UtcNow:o}\t{kind}\t{email}");
        }

        #endregion

        #region games, feedback, analytics, downloads

        JsonObject games()
        {
            JsonNode file = readData("games.json");
            return envelope(Codes.OK, "Games", file["games"], file["appversion"]);
        }

        JsonObject feedback(JsonObject body)
        {
            string missing = feedbackFields.FirstOrDefault(f => text(body, f) == null);
            if (missing != null)
                return envelope(Codes.UNPROCESSABLE_ENTITIES, $"The {missing} field is required.");
            string folder = Path.Combine(dataFolder, "feedback");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}.json"), body.ToJsonString());
            return envelope(Codes.OK, "Thank you for your feedback.");
        }

        JsonObject analytics(JsonObject body)
        {
            string clientId = text(body, "clientID");
            foreach (JsonNode ev in body?["events"]?.AsArray() ?? new JsonArray())
            {
                append("analytics.log", new JsonObject { ["time"] = DateTime.UtcNow.ToString("o"), ["clientID"] = clientId, ["name"] = text(ev as JsonObject, "name") }.ToJsonString());
            }
            return envelope(Codes.OK, "Recorded");
        }

        void sendFile(HttpListenerContext context, string name)
        {
            string file = Path.Combine(dataFolder, "dl", Path.GetFileName(name));
            if (!File.Exists(file))
            {
                context.Response.StatusCode = 404;
                context.Response.Close();
                return;
            }
            byte[] bytes = File.ReadAllBytes(file);
            context.Response.ContentType = "application/zip";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        #endregion

        #region helpers

        /// <summary>The envelope; data and appversion are sent as encrypted JSON text.</summary>
        JsonObject envelope(int code, string msg, JsonNode data = null, JsonNode appversion = null)
        {
            return new JsonObject
            {
                ["status"] = code == Codes.OK,
                ["code"] = code,
                ["msg"] = msg,
                ["version"] = version,
                ["data"] = data == null ? null : encryptString(data.ToJsonString()),
                ["appversion"] = appversion == null ? null : encryptString(appversion.ToJsonString()),
            };
        }

        public static string encryptString(string plainText)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(key, iv))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(plainText);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        static JsonObject readBody(HttpListenerRequest request)
        {
            if (!request.HasEntityBody) return null;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                string json = reader.ReadToEnd();
                return string.IsNullOrWhiteSpace(json) ? null : JsonNode.Parse(json)?.AsObject();
            }
        }

        JsonNode readData(string name)
        {
            lock (fileLock)
            {
                return JsonNode.Parse(File.ReadAllText(Path.Combine(dataFolder, name)), null, readOptions);
            }
        }

        void append(string name, string line)
        {
            lock (fileLock)
            {
                File.AppendAllText(Path.Combine(dataFolder, name), line + Environment.NewLine);
            }
        }

        /// <summary>A string member of a JSON object, or null when the object, the member or its text is missing.</summary>
        static string text(JsonObject obj, string name)
        {
            return obj != null && obj.TryGetPropertyValue(name, out JsonNode node) && node is JsonValue value && value.TryGetValue(out string s) ? s : null;
        }

        #endregion
    }
}
