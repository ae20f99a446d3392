// Stands in for the app's web server (announcement, settings upload and download), over HTTPS on
// loopback with a self-signed certificate made at start.
// Options: --folder DIR (announcement file and uploads), --cert FILE (the certificate, written as
// PEM), --urls https://127.0.0.1:PORT (loopback only; default https://127.0.0.1:5443).
// A client trusts it when started with SSL_CERT_FILE set to the --cert file.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var folder = Path.GetFullPath(builder.Configuration["folder"] ?? Directory.GetCurrentDirectory());
var certFile = Path.GetFullPath(builder.Configuration["cert"] ?? Path.Combine(folder, "server.pem"));
var urls = builder.Configuration["urls"] ?? "https://127.0.0.1:5443";
foreach (var url in urls.Split(';', StringSplitOptions.RemoveEmptyEntries))
{
    if (!Uri.TryCreate(url, UriKind.Absolute, out var u) || u.Scheme != "https" || !u.IsLoopback)
    {
        Console.Error.WriteLine($"Not an https loopback URL: {url}");
        return 2;
    }
}
builder.WebHost.UseUrls(urls);
Directory.CreateDirectory(folder);

// A self-signed certificate for localhost and 127.0.0.1, marked as a CA too (a trust anchor to
// strict clients); a client with SSL_CERT_FILE pointing at it trusts it.
using var key = RSA.Create(2048);
var req = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
var san = new SubjectAlternativeNameBuilder();
san.AddDnsName("localhost");
san.AddIpAddress(IPAddress.Loopback);
req.CertificateExtensions.Add(san.Build());
req.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature
    | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.KeyCertSign, true));
req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
req.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(req.PublicKey, false));
using var made = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
// Re-imported from PKCS#12 so that the key is a stored one that the TLS stack can use on every platform.
var cert = X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pkcs12), null);
builder.WebHost.ConfigureKestrel(o => o.ConfigureHttpsDefaults(h => h.ServerCertificate = cert));

var app = builder.Build();
app.Use(async (ctx, next) =>
{
    await next();
    Console.WriteLine($"{ctx.Request.Method} {ctx.Request.Path} -> {ctx.Response.StatusCode}");
});

const string Ext = ".ourgalaxy";
// A stored settings file for a plain name (with or without the extension); null if the name is not one.
string SettingsPath(string name)
{
    if (name != null && name.EndsWith(Ext, StringComparison.Ordinal)) name = name[..^Ext.Length];
    if (string.IsNullOrWhiteSpace(name) || name.Length > 100 || name.Contains("..") || name.StartsWith('.')
        || name.IndexOfAny(['/', '\\', ':']) >= 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        return null;
    return Path.Combine(folder, name + Ext);
}

app.MapGet("/OurGalaxyAnnouncement.txt", () =>
{
    var path = Path.Combine(folder, "OurGalaxyAnnouncement.txt");
    var body = File.Exists(path) ? File.ReadAllBytes(path) : [];
    return Results.Bytes(body, "text/plain; charset=utf-8");
});

app.MapPost("/OurGalaxySettings/SettingsUpload.php", async (HttpRequest request) =>
{
    if (!request.HasFormContentType) return Results.Text("expected a form\n", statusCode: 400);
    var form = await request.ReadFormAsync();
    var path = SettingsPath(form["name"].ToString());
    if (path == null) return Results.Text("bad name\n", statusCode: 400);
    if (!form.ContainsKey("data")) return Results.Text("no data\n", statusCode: 400);
    var temp = $"{path}.{Guid.NewGuid():N}.tmp";
    await File.WriteAllTextAsync(temp, form["data"].ToString());
    File.Move(temp, path, true);
    return Results.Text($"/OurGalaxySettings/{Path.GetFileName(path)}\n");
});

app.MapGet("/OurGalaxySettings/{name}", (string name) =>
{
    var path = SettingsPath(name);
    if (path == null || !File.Exists(path)) return Results.NotFound();
    return Results.Bytes(File.ReadAllBytes(path), "application/json; charset=utf-8");
});

// The certificate is written once listening (a failed start leaves a running server's file alone).
app.Lifetime.ApplicationStarted.Register(() =>
{
    Directory.CreateDirectory(Path.GetDirectoryName(certFile));
    File.WriteAllText(certFile, made.ExportCertificatePem() + "\n");
    Console.WriteLine($"Server ready on {string.Join(", ", app.Urls)}, folder {folder}, certificate {certFile}");
});
try { app.Run(); }
catch (IOException e) // e.g. the port is taken
{
    Console.Error.WriteLine(e.Message);
    return 1;
}
return 0;
