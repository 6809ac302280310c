// Working replacement of the track API (SoundCloud) that SearchSong, SongButton and InputManager
// call: search, playlist, stream and artwork over a catalogue of its own (catalogue.json and media/),
// on 127.0.0.1. Start: dotnet run --project stubs/SoundCloud [PORT] (or TRACK_API_PORT; default 5055).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

public static class Server
{
    public const int DefaultPort = 5055;
    static readonly string Folder = AppContext.BaseDirectory;

    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : int.TryParse(Environment.GetEnvironmentVariable("TRACK_API_PORT"), out int p) ? p : DefaultPort;
        Start(port);
        Console.WriteLine("Track API replacement on http://127.0.0.1:" + port + "/");
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>A free loopback port, for tests.</summary>
    public static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    public static HttpListener Start(int port)
    {
        JsonElement catalogue = JsonDocument.Parse(File.ReadAllText(Path.Combine(Folder, "catalogue.json"))).RootElement;
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Task.Run(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                Task.Run(() => Answer(ctx, catalogue));
            }
        });
        return listener;
    }

    static void Answer(HttpListenerContext ctx, JsonElement catalogue)
    {
        string[] raw = ctx.Request.RawUrl.Split('?', 2);
        var query = HttpUtility.ParseQueryString(raw.Length > 1 ? raw[1] : "");
        string[] path = raw[0].Trim('/').Split('/');
        string origin = "http://" + ctx.Request.Url.Authority;
        var tracks = catalogue.GetProperty("tracks").EnumerateArray().ToList();
        JsonElement? Track(string id) => tracks.Cast<JsonElement?>().FirstOrDefault(t => t.Value.GetProperty("id").GetString() == id);
        int status = 200;
        byte[] body = null;
        string type = "application/json";
        // Artwork files are served here from the same origin as the API and need no client_id; the
        // real service hands out artwork_url values on its own image host.
        if (path[0] == "artwork" && path.Length == 2 && File.Exists(Path.Combine(Folder, "media", Path.GetFileName(path[1]))))
        {
            body = File.ReadAllBytes(Path.Combine(Folder, "media", Path.GetFileName(path[1])));
            type = "image/png";
        }
        else if (string.IsNullOrEmpty(query["client_id"]))
            status = 401;
        else if (path[0] == "tracks" && path.Length == 1)
        {
            string q = query["q"] ?? "";
            string tag = query["tags"];
            long maxDuration = long.TryParse(query["duration[to]"], out long d) ? d : long.MaxValue;
            int limit = int.TryParse(query["limit"], out int n) ? n : 50;
            body = Json(tracks.Where(t =>
                    (t.GetProperty("title").GetString().Contains(q, StringComparison.OrdinalIgnoreCase)
                     || t.GetProperty("user").GetProperty("username").GetString().Contains(q, StringComparison.OrdinalIgnoreCase))
                    && (tag == null || t.GetProperty("genre").GetString().Equals(tag, StringComparison.OrdinalIgnoreCase)
                        || t.GetProperty("tag_list").GetString().Split(' ').Contains(tag, StringComparer.OrdinalIgnoreCase))
                    && t.GetProperty("duration").GetInt64() <= maxDuration)
                .Take(limit).Select(t => Result(t, origin)).ToList());
        }
        else if (path[0] == "tracks" && path.Length == 3 && path[2] == "stream" && Track(path[1]) is JsonElement track)
        {
            // The stream answer is the audio file itself with status 200, whereas the real track
            // API answers a stream request with a redirect to where the audio lies.
            body = File.ReadAllBytes(Path.Combine(Folder, "media", track.GetProperty("audio").GetString()));
            type = "audio/mpeg";
        }
        else if (path[0] == "playlists" && path.Length == 2
                 && catalogue.GetProperty("playlists").EnumerateArray().FirstOrDefault(l => l.GetProperty("id").GetString() == path[1]) is JsonElement list
                 && list.ValueKind == JsonValueKind.Object)
            body = Json(new { tracks = list.GetProperty("tracks").EnumerateArray().Select(id => Result(Track(id.GetString()).Value, origin)).ToList() });
        else
            status = 404;
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = type;
        body ??= Encoding.UTF8.GetBytes("{\"error\": " + status + "}");
        ctx.Response.OutputStream.Write(body, 0, body.Length);
        ctx.Response.Close();
    }

    /// <summary>A track as the scripts' Result reads it; artwork_url is "" for a track without an image.</summary>
    static Dictionary<string, object> Result(JsonElement t, string origin) => new Dictionary<string, object>
    {
        ["id"] = t.GetProperty("id").GetString(),
        ["title"] = t.GetProperty("title").GetString(),
        ["genre"] = t.GetProperty("genre").GetString(),
        ["user"] = new { username = t.GetProperty("user").GetProperty("username").GetString(), full_name = t.GetProperty("user").GetProperty("full_name").GetString() },
        ["permalink_url"] = t.GetProperty("permalink_url").GetString(),
        ["artwork_url"] = t.GetProperty("artwork").GetString() == "" ? "" : origin + "/artwork/" + t.GetProperty("artwork").GetString(),
    };

    static byte[] Json(object o) => JsonSerializer.SerializeToUtf8Bytes(o);
}
