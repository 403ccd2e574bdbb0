// Stand-in for the game's servers: the game backend (user, game, ad and billing API), the map
// server (mapio.php), the GM files (IGMNB.json, review.json), the banner feed, and the page the
// reachability check asks for. One small HTTP server on 127.0.0.1 that keeps its users (keys, status
// and stages) in a file beside its map save folder, read at start and written on each change; the
// engine's WWW maps the code's fixed hosts onto it (GAME_SERVER).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

public static class GameServer
{
    // The game's placeholder AES key, and the IV its GM file is read with.
    private const string AesKey = "YOUR_AES_KEY";
    private const string GmIV = "YOUR_AES_IV";

    private const string BannerImageUrl = "https://cs-static.banner-host.example/banner/images/1.png";

    // A 1x1 transparent PNG.
    private static readonly byte[] BlankPng = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");

    private class User
    {
        public string ApiKey;
        public JsonObject Items;
        public SortedDictionary<int, JsonObject> Stages = new SortedDictionary<int, JsonObject>();
    }

    private static readonly object _lock = new object();
    private static HttpListener _listener;
    private static Thread _thread;
    private static string _baseUrl;
    private static string _mapSaveFolder;
    private static string _shippedMapFolder;
    private static string _usersFile;
    private static readonly JsonSerializerOptions UsersFile = new JsonSerializerOptions { IncludeFields = true };
    private static Dictionary<string, User> _users;

    /// <summary>
    /// Starts the server (or returns the running one's URL) and returns its base URL, e.g.
    /// http://127.0.0.1:5123. Maps are saved into mapSaveFolder; shippedMapFolder (the game's
    /// Resources/Map, may be null) answers loads of maps never saved. The users are kept in
    /// gameserver-users.json beside mapSaveFolder. Port 0 picks a free one.
    /// </summary>
    public static string Start(string mapSaveFolder, string shippedMapFolder = null, int port = 0)
    {
        lock (_lock)
        {
            if (_listener != null)
            {
                return _baseUrl;
            }

            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            _mapSaveFolder = mapSaveFolder;
            _shippedMapFolder = shippedMapFolder;
            _usersFile = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(mapSaveFolder)), "gameserver-users.json");
            _users = File.Exists(_usersFile)
                ? JsonSerializer.Deserialize<Dictionary<string, User>>(File.ReadAllText(_usersFile), UsersFile)
                : new Dictionary<string, User>();
            _baseUrl = "http://127.0.0.1:" + port;

            _listener = new HttpListener();
            _listener.Prefixes.Add(_baseUrl + "/");
            _listener.Start();

            _thread = new Thread(Serve);
            _thread.IsBackground = true;
            _thread.Name = "GameServer";
            _thread.Start(_listener);

            return _baseUrl;
        }
    }

    public static void Stop()
    {
        lock (_lock)
        {
            if (_listener == null)
            {
                return;
            }

            _listener.Close();
            _thread.Join();
            _listener = null;
        }
    }

    // One request at a time, so the users need no lock.
    private static void Serve(object state)
    {
        HttpListener listener = (HttpListener)state;

        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                return; // closed by Stop
            }

            try
            {
                Handle(context);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("GameServer: " + context.Request.Url + ": " + e);
                context.Response.Abort();
            }
        }
    }

    private static void Handle(HttpListenerContext context)
    {
        string path = context.Request.Url.AbsolutePath;
        Dictionary<string, string> form = ReadForm(context.Request);

        switch (path)
        {
            case "/":
                Reply(context, 200, "text/html", "<html><body>OK</body></html>");
                return;
            case "/json/IGMNB.json":
                Reply(context, 200, "text/plain", Encrypt(AdRatioJson(), AesKey, GmIV));
                return;
            case "/jsons/review/6/review.json":
                Reply(context, 200, "application/json", "{\"iOS\":\"1.0.0\",\"Android\":\"1.0.0\"}");
                return;
            case "/banner/jsons/production/product_6/lang_1/1.json":
                Reply(context, 200, "application/json", BannerJson());
                return;
            case "/banner/images/1.png":
                Reply(context, 200, "image/png", BlankPng);
                return;
            case "/mitanex/mapio.php":
                MapIO(context, form);
                return;
        }

        string requestText;
        form.TryGetValue("request", out requestText);

        JsonObject reply;
        try
        {
            reply = Api(path, requestText == null ? null : JsonNode.Parse(requestText).AsObject());
        }
        catch (Exception e)
        {
            reply = Error(1, "bad request: " + e.Message);
        }

        if (reply == null)
        {
            Reply(context, 404, "text/plain", "Not Found");
            return;
        }

        Reply(context, 200, "application/json", reply.ToJsonString());
    }

    // The backend API: the body's form field "request" holds the JSON that WebProtocolManager
    // sends. Replies are {"code":0,"data":{"detail":...}}, or a non-zero code with a message string.
    private static JsonObject Api(string path, JsonObject request)
    {
        switch (path)
        {
            case "/user/v1/join":
            case "/user/v1/key-update":
            {
                // The user fields come AES-encrypted with the random IV sent beside them.
                JsonObject data = JsonNode.Parse(Decrypt((string)request["data"], AesKey, (string)request["iv"])).AsObject();
                string userId = (string)data["user_id"];
                if (string.IsNullOrEmpty(userId))
                {
                    return Error(1, "no user_id");
                }

                User user;
                if (!_users.TryGetValue(userId, out user))
                {
                    if (path == "/user/v1/key-update")
                    {
                        return Error(2, "unknown user");
                    }

                    user = new User();
                    _users[userId] = user;
                }

                user.ApiKey = NewApiKey();
                SaveUsers();
                return UserReply(userId, user);
            }
            case "/user/v1/login":
            {
                User user = Authorize(request);
                if (user == null)
                {
                    return Error(2, "unknown user or api_key");
                }

                user.ApiKey = NewApiKey();
                SaveUsers();
                return UserReply((string)request["user_id"], user);
            }
            case "/user/v1/heart-beat":
            case "/user/v1/data-update":
            {
                User user = Authorize(request);
                if (user == null)
                {
                    return Error(2, "unknown user or api_key");
                }

                return UserReply((string)request["user_id"], user);
            }
            case "/game/v1/set-user-status":
            {
                User user = Authorize(request);
                if (user == null)
                {
                    return Error(2, "unknown user or api_key");
                }

                user.Items = request["items"].AsObject().DeepClone().AsObject();
                SaveUsers();
                return Ok(new JsonObject());
            }
            case "/game/v1/get-user-status":
            {
                User user = Authorize(request);
                if (user == null)
                {
                    return Error(2, "unknown user or api_key");
                }

                if (user.Items == null)
                {
                    return Error(3, "no status");
                }

                JsonObject detail = new JsonObject();
                detail["items"] = user.Items.DeepClone();
                return Ok(detail);
            }
            case "/game/v1/set-user-stage":
            {
                User user = Authorize(request);
                if (user == null)
                {
                    return Error(2, "unknown user or api_key");
                }

                StoreStage(user, request);
                SaveUsers();
                return Ok(new JsonObject());
            }
            case "/game/v1/set-user-stages":
            {
                User user = Authorize(request);
                if (user == null)
                {
                    return Error(2, "unknown user or api_key");
                }

                foreach (JsonNode stage in request["stages"].AsArray())
                {
                    StoreStage(user, stage.AsObject());
                }
                SaveUsers();
                return Ok(new JsonObject());
            }
            case "/game/v1/get-user-stage":
            {
                User user = Authorize(request);
                if (user == null)
                {
                    return Error(2, "unknown user or api_key");
                }

                int from = (int)request["from"];
                int to = (int)request["to"];
                JsonArray stages = new JsonArray();
                foreach (KeyValuePair<int, JsonObject> pair in user.Stages)
                {
                    if (pair.Key >= from && pair.Key <= to)
                    {
                        stages.Add(pair.Value.DeepClone());
                    }
                }
                return Ok(stages);
            }
            case "/ad/movie-kpi":
            {
                if (Authorize(request) == null)
                {
                    return Error(2, "unknown user or api_key");
                }

                return Ok(new JsonObject());
            }
            case "/v1/coin-charge":
                // No store to ask, so no receipt is ever verified.
                return Error(4, "receipt not verified");
        }

        return null;
    }

    private static User Authorize(JsonObject request)
    {
        User user;
        if (!_users.TryGetValue((string)request["user_id"] ?? string.Empty, out user) || user.ApiKey != (string)request["api_key"])
        {
            return null;
        }

        return user;
    }

    private static void StoreStage(User user, JsonObject request)
    {
        JsonObject stage = new JsonObject();
        stage["stage"] = (int)request["stage"];
        stage["clear"] = (bool)request["clear"];
        stage["score"] = (int)request["score"];
        stage["stars"] = (int)request["stars"];
        user.Stages[(int)request["stage"]] = stage;
    }

    private static void SaveUsers()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_usersFile));
        File.WriteAllText(_usersFile, JsonSerializer.Serialize(_users, UsersFile));
    }

    private static JsonObject UserReply(string userId, User user)
    {
        JsonObject userObject = new JsonObject();
        userObject["user_id"] = userId;
        userObject["api_key"] = user.ApiKey;

        JsonObject detail = new JsonObject();
        detail["user"] = userObject;
        return Ok(detail);
    }

    private static JsonObject Ok(JsonNode detail)
    {
        JsonObject data = new JsonObject();
        data["detail"] = detail;

        JsonObject reply = new JsonObject();
        reply["code"] = 0;
        reply["data"] = data;
        return reply;
    }

    // The client logs "data" of an error reply as a string.
    private static JsonObject Error(int code, string message)
    {
        JsonObject reply = new JsonObject();
        reply["code"] = code;
        reply["data"] = message;
        return reply;
    }

    private static string NewApiKey()
    {
        return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLower();
    }

    // The map server: action=load|save of filename NNNN; data is the map JSON to save.
    private static void MapIO(HttpListenerContext context, Dictionary<string, string> form)
    {
        string action;
        string filename;
        form.TryGetValue("action", out action);
        form.TryGetValue("filename", out filename);

        if (filename == null || filename.Length != 4 || !int.TryParse(filename, out _))
        {
            Reply(context, 400, "text/plain", "bad filename");
            return;
        }

        string saved = Path.Combine(_mapSaveFolder, filename + ".json");

        if (action == "save")
        {
            string data;
            form.TryGetValue("data", out data);
            Directory.CreateDirectory(_mapSaveFolder);
            File.WriteAllText(saved, data ?? string.Empty);
            Reply(context, 200, "text/plain", "saved");
        }
        else if (action == "load")
        {
            if (File.Exists(saved))
            {
                Reply(context, 200, "application/json", File.ReadAllText(saved));
                return;
            }

            if (_shippedMapFolder != null && Directory.Exists(_shippedMapFolder))
            {
                string[] shipped = Directory.GetFiles(_shippedMapFolder, filename + ".*");
                if (shipped.Length > 0)
                {
                    Reply(context, 200, "application/json", File.ReadAllText(shipped[0]));
                    return;
                }
            }

            Reply(context, 404, "text/plain", "no map " + filename);
        }
        else
        {
            Reply(context, 400, "text/plain", "bad action");
        }
    }

    // Ad network weights per platform and language block, and "ad": stage plays between popup ads (0: none).
    private static string AdRatioJson()
    {
        JsonObject weights = new JsonObject();
        weights["i-mobile"] = 1;
        weights["nend"] = 1;
        weights["FAN"] = 1;
        weights["applovin"] = 1;

        JsonObject platform = new JsonObject();
        platform["native"] = weights.DeepClone();
        platform["native_global"] = weights.DeepClone();

        JsonObject json = new JsonObject();
        json["ios"] = platform.DeepClone();
        json["android"] = platform.DeepClone();
        json["ad"] = 3;
        return json.ToJsonString();
    }

    // One banner, open from a day before now to thirty days after; "os" 0 is iPhone, as the
    // backend counts.
    private static string BannerJson()
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        JsonObject banner = new JsonObject();
        banner["id"] = 1;
        banner["category_id"] = 1;
        banner["order_num"] = 1;
        banner["os"] = 0;
        banner["title"] = "Banner";
        banner["img"] = BannerImageUrl;
        banner["url"] = "https://www.example.com/";
        banner["level_bigger_than"] = 0;
        banner["level_smaller_than"] = 300;
        banner["first_user"] = false;
        banner["one_time_at_period"] = false;
        banner["start_at"] = now - 24 * 60 * 60;
        banner["end_at"] = now + 30 * 24 * 60 * 60;
        banner["created_at"] = "2018-01-01T00:00:00";
        banner["updated_at"] = "2018-01-01T00:00:00";

        return new JsonArray(banner).ToJsonString();
    }

    // The body as a urlencoded form, as WWWForm sends it.
    private static Dictionary<string, string> ReadForm(HttpListenerRequest request)
    {
        Dictionary<string, string> form = new Dictionary<string, string>();

        string body;
        using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
        {
            body = reader.ReadToEnd();
        }

        foreach (string pair in body.Split('&'))
        {
            if (pair.Length == 0)
            {
                continue;
            }

            int equals = pair.IndexOf('=');
            string name = WebUtility.UrlDecode(equals < 0 ? pair : pair.Substring(0, equals));
            string value = equals < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(equals + 1));
            form[name] = value;
        }

        return form;
    }

    private static void Reply(HttpListenerContext context, int status, string contentType, string body)
    {
        Reply(context, status, contentType + "; charset=utf-8", Encoding.UTF8.GetBytes(body));
    }

    private static void Reply(HttpListenerContext context, int status, string contentType, byte[] body)
    {
        context.Response.StatusCode = status;
        context.Response.ContentType = contentType;
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }

    // Encoder's AES (the encoding is part of the protocol): AES-CBC, PKCS7, base64 text; key bytes
    // are the SHA-256 of the key string, IV bytes the IV string's UTF-8 bytes cut or zero-padded to 16.
    private static string Encrypt(string plain, string key, string iv)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(plain), IVBytes(iv)));
        }
    }

    private static string Decrypt(string cipher, string key, string iv)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(cipher), IVBytes(iv)));
        }
    }

    private static byte[] IVBytes(string iv)
    {
        byte[] bytes = new byte[16];
        byte[] given = Encoding.UTF8.GetBytes(iv);
        Array.Copy(given, bytes, Math.Min(given.Length, bytes.Length));
        return bytes;
    }
}
