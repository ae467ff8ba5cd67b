// Stand-in for the vendor's release server, which can't be had here. It serves one folder as the
// latest release on 127.0.0.1:<port>: GET /latest answers the release JSON that the installer reads
// (tag_name and name from the arguments, body from notes.md in the folder, one asset a file with its
// download address and SHA-256 digest), GET /files/<name> answers that file, anything else is 404.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Stubs;

public sealed class ReleaseServer : IDisposable
{
    private const string NOTES_FILE_NAME = "notes.md";

    private readonly HttpListener _listener = new();
    private readonly string _folder;
    private readonly string _tag;
    private readonly string _name;

    public string BaseUrl { get; }

    public string LatestUrl => BaseUrl + "latest";

    /// <summary>
    /// Starts serving at once; port 0 takes a free port.
    /// </summary>
    public ReleaseServer(string folder, string tag, string name, int port = 0)
    {
        _folder = Path.GetFullPath(folder);
        _tag = tag;
        _name = name;
        BaseUrl = $"http://127.0.0.1:{(port == 0 ? FreePort() : port)}/";
        _listener.Prefixes.Add(BaseUrl);
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    public static async Task Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.Error.WriteLine("Usage: ReleaseServer <folder> <tag> <name> [port]");
            Environment.Exit(2);
        }

        using ReleaseServer server = new(args[0], args[1], args[2], args.Length > 3 ? int.Parse(args[3]) : 8080);
        Console.WriteLine($"Serving '{args[0]}' as the latest release at {server.LatestUrl}, Ctrl+C stops");
        await Task.Delay(Timeout.Infinite);
    }

    private static int FreePort()
    {
        TcpListener probe = new(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception)
            {
                return; // stopped
            }

            try
            {
                Answer(context);
            }
            catch (Exception)
            {
                context.Response.StatusCode = 500;
            }
            finally
            {
                context.Response.Close();
            }
        }
    }

    private void Answer(HttpListenerContext context)
    {
        string path = context.Request.Url!.AbsolutePath;
        string file = path.StartsWith("/files/") ? Path.Combine(_folder, Path.GetFileName(Uri.UnescapeDataString(path.Substring(7)))) : string.Empty;
        byte[] body;

        if (path == "/latest")
        {
            body = JsonSerializer.SerializeToUtf8Bytes(LatestRelease());
            context.Response.ContentType = "application/json";
        }
        else if (file.Length > 0 && File.Exists(file))
        {
            body = File.ReadAllBytes(file);
            context.Response.ContentType = ContentType(file);
        }
        else
        {
            context.Response.StatusCode = 404;
            return;
        }

        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body);
    }

    private object LatestRelease()
    {
        string notes = Path.Combine(_folder, NOTES_FILE_NAME);
        return new
        {
            tag_name = _tag,
            name = _name,
            body = File.Exists(notes) ? File.ReadAllText(notes) : null,
            assets = Directory.GetFiles(_folder)
                .Where(file => Path.GetFileName(file) != NOTES_FILE_NAME)
                .Order()
                .Select(file => new
                {
                    name = Path.GetFileName(file),
                    content_type = ContentType(file),
                    browser_download_url = BaseUrl + "files/" + Uri.EscapeDataString(Path.GetFileName(file)),
                    digest = "sha256:" + Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(file)))
                })
        };
    }

    private static string ContentType(string file) => Path.GetExtension(file) switch
    {
        ".exe" => "application/vnd.microsoft.portable-executable",
        ".msi" => "application/x-msi",
        ".zip" => "application/zip",
        _ => "application/octet-stream"
    };

    public void Dispose()
    {
        _listener.Close();
    }
}
