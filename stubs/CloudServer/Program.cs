// Stand-in replacement of the movie-sharing web service that src/linerider/Silverlight/Net/LineRiderServices.cs
// calls. It listens on the address that API_Server in LineriderResources.resx names, wraps every reply in API_SIG,
// keeps accounts in accounts.txt (user|password a line) and uploaded movies in movies/ (or DIR/movies with --data DIR).
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

string projectDir = AppContext.BaseDirectory;
while (!File.Exists(Path.Combine(projectDir, "CloudServer.csproj")))
    projectDir = Path.GetDirectoryName(projectDir.TrimEnd('/', '\\'))
        ?? throw new Exception("CloudServer.csproj not found above " + AppContext.BaseDirectory);
int dataArg = Array.IndexOf(args, "--data");
string movieDir = Path.Combine(dataArg >= 0 ? args[dataArg + 1] : projectDir, "movies");
Directory.CreateDirectory(movieDir);

var resx = XDocument.Load(Path.Combine(projectDir, "../../src/linerider/Silverlight/Main/Resource/LineriderResources.resx"))
    .Root.Elements("data").ToDictionary(d => (string)d.Attribute("name"), d => (string)d.Element("value"));
string apiServer = resx["API_Server"], sig = resx["API_SIG"], betaName = resx["BetaInternalName"];
var accounts = File.ReadAllLines(Path.Combine(projectDir, "accounts.txt")).Where(l => l.Contains('|'))
    .ToDictionary(l => l[..l.IndexOf('|')], l => l[(l.IndexOf('|') + 1)..]);

var pending = new Dictionary<ulong, string>();                     // UniqueId issued by login -> user
var sessions = new Dictionary<ulong, (string User, ulong Unique)>(); // SessionId issued by authenticate

var listener = new HttpListener();
listener.Prefixes.Add(apiServer.TrimEnd('/') + "/");
listener.Start();
Console.WriteLine($"listening on {apiServer}, movies in {movieDir}");
while (true)
{
    var ctx = listener.GetContext();
    string reply;
    try { reply = sig + Handle(ctx.Request) + sig; }
    catch (Exception ex) { ctx.Response.StatusCode = 500; reply = ex.Message; }
    Console.WriteLine($"{ctx.Request.QueryString["function"]} -> {(reply.Length > 120 ? reply[..120] + "..." : reply)}");
    byte[] body = Encoding.UTF8.GetBytes(reply);
    ctx.Response.ContentType = "text/plain; charset=utf-8";
    ctx.Response.OutputStream.Write(body);
    ctx.Response.Close();
}

string Handle(HttpListenerRequest req)
{
    var q = req.QueryString;
    string function = q["function"], jkawsl = q["jkawsl"] ?? "";
    if (function == "login") // the client's jkawsl is built before it has a session, so only the password counts
    {
        if (!accounts.TryGetValue(q["username"] ?? "", out var password) || password != q["password"]) return "";
        ulong unique = (ulong)Random.Shared.NextInt64(1, 1L << 32); // LineRiderServices.parseUniqueId: a prefix char, then hex of a UInt32
        pending[unique] = q["username"];
        return "U" + unique.ToString("x8");
    }
    string sk = SkOf(jkawsl); // convertSessionIDToHexFriendly(SessionId) + convertUniqueIDToHexFriendly(UniqueId)
    if (function == "authenticate") // the session part is whatever the client held before ("0000")
    {
        if (sk == null || !pending.TryGetValue(Num(sk[4..]), out var user) || !jkawsl.Equals(Jkaw(sk), StringComparison.OrdinalIgnoreCase))
            return "";
        pending.Remove(Num(sk[4..]));
        ulong session = (ulong)Random.Shared.Next(1, int.MaxValue); // the client reads it with Convert.ToInt32
        sessions[session] = (user, Num(sk[4..]));
        return session.ToString();
    }
    if (sk == null || !sessions.TryGetValue(Num(sk[..4]), out var s)
        || !jkawsl.Equals(Jkaw(Bytes(Num(sk[..4]), 4) + Bytes(s.Unique, 6)), StringComparison.OrdinalIgnoreCase))
        return "MD5 doesn't match";

    string id = q["FileID"] ?? "";
    string file = Path.Combine(movieDir, id + ".txt");
    string[] movie = id.Length == 32 && id.All(Uri.IsHexDigit) && File.Exists(file) ? File.ReadAllLines(file) : null;
    switch (function)
    {
        case "upload": // form body Public=Y|N&FileData=<hex>; the reply is the caller's updated list
            var form = new StreamReader(req.InputStream).ReadToEnd().Split('&')
                .Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
            string hex = form.GetValueOrDefault("FileData", "");
            byte[] data = Convert.FromHexString(hex);
            string name = (q["FileName"] ?? "").ReplaceLineEndings(" ");
            long ticks = DateTime.UtcNow.Ticks;
            string hash = Md5(s.User + "\n" + name + "\n" + ticks);
            File.WriteAllLines(Path.Combine(movieDir, hash + ".txt"), [s.User, name, form.GetValueOrDefault("Public") == "Y" ? "Y" : "N",
                ticks.ToString(), Convert.ToHexStringLower(MD5.HashData(data)), data.Length.ToString(), hex]);
            return TrackList(s.User);
        case "download": // the owner's own movie, or anyone's public one; the client hex-decodes the reply
            return movie != null && (movie[0] == s.User || movie[2] == "Y") ? movie[6] : "";
        case "delete": // owner only; the reply is the caller's updated list
            if (movie != null && movie[0] == s.User) File.Delete(file);
            return TrackList(s.User);
        case "tracklist":
            return TrackList(s.User);
    }
    return "";
}

// scrHostContainer.populateCloudMovies: a count line, then per movie name, hash (the FileID), MD5, size,
// persisted size (shown divided by 8 and 1000 as kb, so given in bits) and Y/N for public.
string TrackList(string user)
{
    var mine = Directory.GetFiles(movieDir, "*.txt").Select(f => (Hash: Path.GetFileNameWithoutExtension(f), Lines: File.ReadAllLines(f)))
        .Where(m => m.Lines[0] == user).OrderBy(m => long.Parse(m.Lines[3])).ToList();
    return string.Join("\n", mine.Select(m => $"{m.Lines[1]}\n{m.Hash}\n{m.Lines[4]}\n{m.Lines[5]}\n{long.Parse(m.Lines[5]) * 8}\n{m.Lines[2]}")
        .Prepend(mine.Count.ToString()));
}

// LineRiderServices.jkaw(): hexEncode(rc4Encrypt(BetaInternalName, sk) + str_md5(sk)).
string Jkaw(string sk) => PageFunctions.HexEncode(PageFunctions.Rc4Encrypt(betaName, sk) + PageFunctions.StrMd5(sk));

// The 10-char sk (4 session chars, 6 unique-id chars) that the caller encrypted into the first 20 hex digits.
string SkOf(string jkawsl) => jkawsl.Length == 84 && jkawsl.All(Uri.IsHexDigit)
    ? PageFunctions.Rc4Encrypt(betaName, Encoding.Latin1.GetString(Convert.FromHexString(jkawsl[..20]))) : null;

static ulong Num(string chars) => chars.Aggregate(0UL, (n, c) => n << 8 | (byte)c);
static string Bytes(ulong n, int count) => new(Enumerable.Range(0, count).Select(i => (char)(byte)(n >> 8 * (count - 1 - i))).ToArray());
static string Md5(string text) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
