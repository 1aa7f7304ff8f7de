// Stand-in for the customs' telematic SOAP service (TelematicoFtpWsBindingImplService), which can't
// be had here. It listens with HTTPS on this machine (a self-signed certificate for localhost, made
// at the first start) and answers only what cServiziDogane calls: put, getlog, ls and get, as SOAP
// 1.1 with MTOM and Basic authentication. When a signed file <name>.<L><nn>.p7m is stored, it also
// stores the outcome <name>.J<nn>.p7m, signed with its own certificate; the real service's
// processing is not rebuilt.
// Usage: dotnet ServizioDogane.dll FOLDER [PORT]
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

string cartella = Path.GetFullPath(args.Length > 0 ? args[0] : "servizio");
int porta = args.Length > 1 ? int.Parse(args[1]) : 8443;
string archivio = Directory.CreateDirectory(Path.Combine(cartella, "file")).FullName;
X509Certificate2 certificato = Certificato(Path.Combine(cartella, "localhost"));
string log = "";

var builder = WebApplication.CreateSlimBuilder();
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, porta, l => l.UseHttps(certificato)));
var app = builder.Build();
app.MapPost("/{**percorso}", async (HttpContext ctx) =>
{
    // As the real service: the first request without credentials gets the Basic challenge.
    if (!ctx.Request.Headers.Authorization.ToString().StartsWith("Basic "))
    {
        ctx.Response.StatusCode = 401;
        ctx.Response.Headers.WWWAuthenticate = "Basic realm=\"\"";
        return;
    }
    var corpo = new MemoryStream();
    await ctx.Request.Body.CopyToAsync(corpo);
    XElement richiesta = Richiesta(ctx.Request.ContentType, corpo.ToArray(), out var allegati);
    string Valore(string nome) => richiesta.Elements().FirstOrDefault(e => e.Name.LocalName == nome)?.Value ?? "";
    string operazione = richiesta.Name.LocalName, risposta;
    switch (operazione)
    {
        case "put":
            string nome = Path.GetFileName(Valore("fileMsg_Nome"));
            XElement contenuto = richiesta.Elements().First(e => e.Name.LocalName == "fileMsg_Content");
            XElement include = contenuto.Elements().FirstOrDefault(e => e.Name.LocalName == "Include");
            byte[] dati = include != null ? allegati[Uri.UnescapeDataString(include.Attribute("href").Value.Substring(4))] : Convert.FromBase64String(contenuto.Value);
            File.WriteAllBytes(Path.Combine(archivio, nome), dati);
            log = Esito(nome, dati);
            risposta = Elemento("putReturn", "Caricato con successo.");
            break;
        case "getlog":
            risposta = Elemento("getlogReturn", Convert.ToBase64String(Encoding.UTF8.GetBytes(log)));
            break;
        case "ls":
            var filtro = new Regex("^" + Regex.Escape(Valore("pattern")).Replace("\\*", ".*").Replace("\\?", ".") + "$");
            risposta = Elemento("lsReturn", string.Join("\n", Directory.GetFiles(archivio).Select(Path.GetFileName).Where(f => filtro.IsMatch(f)).Order()));
            break;
        case "get":
            string richiesto = Path.Combine(archivio, Path.GetFileName(Valore("fileName")));
            risposta = Elemento("getReturn", File.Exists(richiesto) ? Convert.ToBase64String(File.ReadAllBytes(richiesto)) : "");
            break;
        default:
            ctx.Response.StatusCode = 500;
            await ctx.Response.WriteAsync("operation not served by the stand-in: " + operazione);
            return;
    }
    // Mono's WCF client reads only an MTOM (multipart/related) reply; the content goes inline as
    // base64, in the namespace of the request (Mono sends the Body-style requests unqualified).
    string confine = "uuid:" + Guid.NewGuid();
    ctx.Response.ContentType = $"multipart/related; type=\"application/xop+xml\"; start=\"<root>\"; start-info=\"text/xml\"; boundary=\"{confine}\"";
    await ctx.Response.WriteAsync($"--{confine}\r\nContent-ID: <root>\r\nContent-Transfer-Encoding: 8bit\r\nContent-Type: application/xop+xml;charset=utf-8;type=\"text/xml\"\r\n\r\n"
        + $"<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><{operazione}Response xmlns=\"{richiesta.Name.NamespaceName}\">{risposta}</{operazione}Response></s:Body></s:Envelope>"
        + $"\r\n--{confine}--\r\n");
});
app.Run();

static string Elemento(string nome, string valore) => $"<{nome} xmlns=\"\">{SecurityElement.Escape(valore)}</{nome}>";

// The body element of the SOAP envelope; with MTOM the envelope is the first MIME part and the
// other parts are returned by Content-ID.
static XElement Richiesta(string tipo, byte[] corpo, out Dictionary<string, byte[]> allegati)
{
    allegati = new Dictionary<string, byte[]>();
    byte[] busta = corpo;
    // Mono writes the MIME headers, boundary included, at the start of the body.
    int testa = Indice(corpo, "\r\n\r\n"u8.ToArray(), 0);
    var confine = Regex.Match(tipo + (testa > 0 ? Encoding.ASCII.GetString(corpo, 0, testa) : ""), "boundary=\"?([^\";\r\n]+)\"?");
    if (confine.Success)
    {
        byte[] separatore = Encoding.ASCII.GetBytes("--" + confine.Groups[1].Value);
        bool prima = true;
        int inizio = Indice(corpo, separatore, 0);
        while (inizio >= 0)
        {
            int dopo = inizio + separatore.Length, fine = Indice(corpo, separatore, dopo);
            int intestazioni = Indice(corpo, "\r\n\r\n"u8.ToArray(), dopo);
            if (fine < 0 || intestazioni < 0 || intestazioni > fine) break;
            byte[] dati = corpo[(intestazioni + 4)..(fine - 2)];
            var id = Regex.Match(Encoding.ASCII.GetString(corpo, dopo, intestazioni - dopo), @"Content-ID:\s*<?([^>\r\n]+)>?", RegexOptions.IgnoreCase);
            if (prima) busta = dati; else allegati[id.Groups[1].Value.Trim()] = dati;
            prima = false;
            inizio = fine;
        }
    }
    return XDocument.Parse(Encoding.UTF8.GetString(busta)).Descendants().First(e => e.Name.LocalName == "Body").Elements().First();
}

static int Indice(byte[] dati, byte[] cercato, int da)
{
    for (int i = da; i <= dati.Length - cercato.Length; i++)
        if (dati.AsSpan(i, cercato.Length).SequenceEqual(cercato)) return i;
    return -1;
}

// The outcome of an upload <name>.<L><nn>.p7m: for each record of the signed content that starts
// with an IE8.. message type or ALCO.., its first 50 characters, "P" at offset 50 and, at offset 90,
// a 21-character reference derived from the content. Returns the log: empty when it went well.
string Esito(string nome, byte[] caricato)
{
    var parti = Regex.Match(nome, @"^(.*)\.[A-Za-z](\d\d)\.p7m$", RegexOptions.IgnoreCase);
    if (!parti.Success) return "";
    var firmato = new SignedCms();
    try
    {
        firmato.Decode(caricato);
    }
    catch (CryptographicException)
    {
        return "Errore: " + nome + " non e' un file firmato.";
    }
    byte[] testo = firmato.ContentInfo.Content;
    string riferimento = DateTime.Today.ToString("yy") + "IT" + Convert.ToHexString(SHA256.HashData(testo))[..17];
    var righe = Encoding.ASCII.GetString(testo).Split('\n').Select(r => r.TrimEnd('\r'))
        .Where(r => r.StartsWith("IE8") || r.StartsWith("ALCO"))
        .Select(r => r.PadRight(50)[..50] + "P" + new string(' ', 39) + riferimento);
    var esito = new SignedCms(new ContentInfo(Encoding.ASCII.GetBytes(string.Join("\r\n", righe) + "\r\n")), false);
    esito.ComputeSignature(new CmsSigner(certificato));
    File.WriteAllBytes(Path.Combine(archivio, parti.Groups[1].Value + ".J" + parti.Groups[2].Value + ".p7m"), esito.Encode());
    return "";
}

static X509Certificate2 Certificato(string nome)
{
    if (!File.Exists(nome + ".pfx"))
    {
        using var chiave = RSA.Create(2048);
        var richiesta = new CertificateRequest("CN=localhost, O=ServizioDogane stand-in", chiave, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var san = new SubjectAlternativeNameBuilder();
        san.AddDnsName("localhost");
        san.AddIpAddress(IPAddress.Loopback);
        richiesta.CertificateExtensions.Add(san.Build());
        using var nuovo = richiesta.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(5));
        File.WriteAllBytes(nome + ".pfx", nuovo.Export(X509ContentType.Pfx, ""));
        File.WriteAllText(nome + ".crt", nuovo.ExportCertificatePem());
    }
    return X509CertificateLoader.LoadPkcs12FromFile(nome + ".pfx", "");
}
