// Solnevan: a stand-in for the app's real back-end. Builds the web host: the HTTP routes and the WebSocket at "/".
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Solnevan;

/// <summary>
/// Start it with Build(args) (args as on the command line, e.g. "--urls", "http://127.0.0.1:0", "--data", path,
/// "--outbox", path) or StartAsync(); read what it recorded through GetState(app).
/// </summary>
public static class Server
{
    internal static readonly JsonSerializerOptions Pisanje = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly JsonNodeOptions CI = new() { PropertyNameCaseInsensitive = true };

    /// <summary>Default seed file: data.json beside the assembly.</summary>
    public static string DefaultDataPath => Path.Combine(AppContext.BaseDirectory, "data.json");

    public static WebApplication Build(string[] args, string dataPath = null, string outboxPath = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:5080");
        dataPath ??= builder.Configuration["data"] ?? DefaultDataPath;
        outboxPath ??= builder.Configuration["outbox"] ?? Path.Combine(Path.GetTempPath(), "Solnevan", $"outbox-{DateTime.Now:yyyyMMdd-HHmmss}-{Guid.NewGuid():N}");
        builder.Services.AddSingleton(new State(dataPath, outboxPath));
        builder.Services.Configure<HostOptions>(o => o.ShutdownTimeout = TimeSpan.FromSeconds(5));

        var app = builder.Build();
        app.UseWebSockets();
        app.Map("/", ctx => WebSocketAsync(ctx, app.GetState(), app.Lifetime.ApplicationStopping));
        MapHttp(app, app.GetState());
        return app;
    }

    /// <summary>Builds and starts on a free loopback port; Address(app) tells where.</summary>
    public static async Task<WebApplication> StartAsync(string dataPath = null, string outboxPath = null)
    {
        var app = Build(["--urls", "http://127.0.0.1:0"], dataPath, outboxPath);
        await app.StartAsync();
        return app;
    }

    public static State GetState(this WebApplication app) => app.Services.GetRequiredService<State>();

    /// <summary>The bound address after start, e.g. "http://127.0.0.1:41234" (the profile's URL Adresa).</summary>
    public static string Address(this WebApplication app) => app.Urls.First();

    // ---- WebSocket ----

    static async Task WebSocketAsync(HttpContext ctx, State state, CancellationToken stopping)
    {
        if (!ctx.WebSockets.IsWebSocketRequest)
        {
            await Odgovor(new { error = "WebSocket only" }, 400).ExecuteAsync(ctx);
            return;
        }
        using var ws = await ctx.WebSockets.AcceptWebSocketAsync();
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ctx.RequestAborted, stopping);
        var zahtjevi = new Zahtjevi(state);
        var buf = new byte[16 * 1024];
        var poruka = new MemoryStream();
        try
        {
            while (ws.State == WebSocketState.Open)
            {
                var r = await ws.ReceiveAsync(buf, cts.Token);
                if (r.MessageType == WebSocketMessageType.Close)
                {
                    await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                    break;
                }
                poruka.Write(buf, 0, r.Count);
                if (!r.EndOfMessage) continue;
                var odgovor = zahtjevi.Obradi(Encoding.UTF8.GetString(poruka.ToArray()));
                poruka.SetLength(0);
                if (odgovor != null)
                    await ws.SendAsync(Encoding.UTF8.GetBytes(odgovor), WebSocketMessageType.Text, true, cts.Token);
            }
        }
        catch (Exception e) when (e is OperationCanceledException or WebSocketException) { }
    }

    // ---- HTTP; routes match case-insensitively ----

    static void MapHttp(WebApplication app, State s)
    {
        var d = s.Data;

        Post(app, s, "/Osoba/SviParametriV1", (ctx, b) =>
        {
            if (!Hash(s, b)) return Neovlasteno();
            var poruka = Str(b, "Poruka");
            if (!string.IsNullOrEmpty(poruka)) s.Upotrebe.Add(new Upotreba(ctx.Request.Path, ctx.Request.QueryString.Value, B64(poruka)));
            var ip = ctx.Connection.LocalIpAddress;
            if (ip != null && ip.IsIPv4MappedToIPv6) ip = ip.MapToIPv4();
            string[][] p =
            [
                ["WebSocket_UseSSL", "0"], ["WebSocket_Adresa", (ip ?? IPAddress.Loopback).ToString()],
                ["WebSocket_Port", ctx.Connection.LocalPort.ToString()], ["WebSocket_NazivKataloga", d.Postavke.WebSocketNazivKataloga],
                ["WebSocket_Grupa", d.Postavke.WebSocketGrupa], ["WebSocket_Kanal", d.Postavke.WebSocketKanal],
                ["WebSocket_TipKorisnika", d.Postavke.WebSocketTipKorisnika],
            ];
            return Odgovor(p.Select((x, i) => new { ParameterID = i + 1, Name = x[0], Value = x[1] }));
        });

        Post(app, s, "/Osoba/SveOsobeV1", (ctx, b) =>
        {
            if (!Hash(s, b)) return Neovlasteno();
            var k = Osoba(s, b);
            return Odgovor(k == null ? [] : k.Kupci.Select(s.Partner).Where(p => p != null).Select(p => new
            {
                OsobaID = $"{k.OsobaID}", k.Ime, k.Prezime, PartnerNaziv = p.Naziv, Lozinka = k.WebSifra,
                PartnerID = $"{p.PartnerID}", Adresa = p.Adresa1, Mjesto = p.Grad,
            }).ToList());
        });

        Post(app, s, "/Osoba/SkladistaInventure", (ctx, b) =>
        {
            if (!Hash(s, b)) return Neovlasteno();
            var k = Osoba(s, b);
            if (k == null) return Odgovor("UnknownPerson");
            if (k.InventurnaSkladista.Count == 0) return Odgovor("NoPermission");
            return Odgovor(new
            {
                k.OsobaID, PartnerID = k.Kupci.FirstOrDefault(),
                Skladista = k.InventurnaSkladista.Select(s.Skladiste).Where(x => x != null).Select((x, i) => new
                {
                    SkladistaInventuraID = i + 1, Skladiste = x.Sifra, x.Naziv, x.Adresa,
                }).ToList(),
            });
        });

        Post(app, s, "/Kosara/KosaraProvjeraMobile", (ctx, b) =>
            Odgovor(Kosara(s, b, -1).Where(x => x.RobaID == 0).Select(x => x.Sifra).Distinct().ToList()));

        Post(app, s, "/Kosara/AzurirajKosaruMobileV1", (ctx, b) =>
        {
            int osoba = Qi(ctx, "osobaid"), partner = Qi(ctx, "partnerid");
            if (!d.Korisnici.Any(k => k.OsobaID == osoba)) return Odgovor(new { error = "nepoznata osoba" }, 400);
            s.Kosare[$"NAR|{osoba}|{partner}"] = Kosara(s, b, partner);
            return Odgovor("OK");
        });

        Post(app, s, "/Narudzba/NarudzbaMobileV1", (ctx, b) =>
        {
            if (!Hash(s, b)) return Neovlasteno();
            int osoba = Qi(ctx, "osobaid"), partner = Qi(ctx, "partnerid");
            if (!s.Kosare.Remove($"NAR|{osoba}|{partner}", out var stavke) || stavke.Count == 0)
                return Odgovor(new { error = "košarica je prazna" }, 400);
            var dok = s.NoviDokument("NAR", partner, "", Str(b, "Poruka"), "Zaprimljen");
            dok.OsobaID = osoba;
            dok.Stavke = stavke;
            return Odgovor($"{dok.Id}");
        });

        Post(app, s, "/Kosara/KosaraInventura", (ctx, b) =>
        {
            int osoba = Qi(ctx, "osobaid");
            if (!d.Korisnici.Any(k => k.OsobaID == osoba)) return Odgovor(new { error = "nepoznata osoba" }, 400);
            s.Kosare[$"INV|{osoba}"] = Kosara(s, b, 0);
            return Odgovor("OK");
        });

        Post(app, s, "/Narudzba/Inventura", (ctx, b) =>
        {
            if (!Hash(s, b)) return Neovlasteno();
            var n = JsonNode.Parse(B64(Str(b, "Poruka")), CI);
            int osoba = Zahtjevi.I(n?["OsobaID"]);
            var skl = Zahtjevi.S(n?["Skladiste"]);
            if (s.Skladiste(skl) == null) return Odgovor(new { error = $"nepoznato skladište '{skl}'" }, 400);
            if (!s.Kosare.Remove($"INV|{osoba}", out var stavke) || stavke.Count == 0)
                return Odgovor(new { error = "inventura je prazna" }, 400);
            var dok = s.NoviDokument("INV", 0, skl, Zahtjevi.S(n?["Napomena"]), "Zaprimljen");
            dok.OsobaID = osoba;
            dok.Stavke = stavke;
            return Odgovor($"{dok.Id}");
        });

        Post(app, s, "/Narudzba/UcitanaNarudzba", (ctx, b) =>
            Odgovor(s.Dokument(Qi(ctx, "id")) is { Vrsta: "NAR" or "INV", Ucitan: true } ? 1 : 0));

        Post(app, s, "/Email/Send", (ctx, b) =>
        {
            if (Str(b, "Hash") != s.MasterHash) return Neovlasteno();
            var mail = new { To = Str(b, "To"), From = Str(b, "From"), Subject = Str(b, "Subject"), Message = Str(b, "Message") };
            s.UOutbox("Email", mail.Subject ?? "", "email.json", JsonSerializer.SerializeToUtf8Bytes(mail, Pisanje));
            return Odgovor("OK");
        });

        Post(app, s, "/Katalog/SendEmailNotification", (ctx, b) =>
        {
            if (!Hash(s, b)) return Neovlasteno();
            s.UOutbox("Obavijest", "", "obavijest.html", Encoding.UTF8.GetBytes(Str(b, "Poruka") ?? ""));
            return Odgovor("OK");
        });

        app.MapPost("/Update/PosaljiDatoteke", async ctx =>
        {
            if (!ctx.Request.HasFormContentType) { await Odgovor(new { error = "multipart expected" }, 400).ExecuteAsync(ctx); return; }
            var form = await ctx.Request.ReadFormAsync();
            var datoteke = new List<(string Ime, byte[] Sadrzaj)>();
            foreach (var f in form.Files)
            {
                using var ms = new MemoryStream();
                await f.CopyToAsync(ms);
                datoteke.Add((f.FileName ?? f.Name, ms.ToArray()));
            }
            lock (s.Lock)
                foreach (var (ime, sadrzaj) in datoteke) s.UOutbox("Datoteka", ctx.Request.QueryString.Value ?? "", ime, sadrzaj);
            await Odgovor("Success").ExecuteAsync(ctx);
        });

        // Usage statistics (PrijavaUpotrebe posts an UpotrebaDto) are accepted on any other path and recorded.
        app.MapFallback(async ctx =>
        {
            var b = await Tijelo(ctx);
            if (ctx.Request.Method == "POST" && b is JsonObject o && o["UpotrebaID"] != null)
            {
                lock (s.Lock) s.Upotrebe.Add(new Upotreba(ctx.Request.Path, ctx.Request.QueryString.Value, b.ToJsonString()));
                await Odgovor("OK").ExecuteAsync(ctx);
                return;
            }
            await Odgovor(new { error = $"nepoznata putanja {ctx.Request.Path}" }, 404).ExecuteAsync(ctx);
        });
    }

    static void Post(WebApplication app, State s, string path, Func<HttpContext, JsonNode, IResult> f) =>
        app.MapPost(path, async ctx =>
        {
            var b = await Tijelo(ctx);
            IResult r;
            try
            {
                lock (s.Lock) r = f(ctx, b);
            }
            catch (Exception e)
            {
                r = Odgovor(new { error = e.Message }, e is FormatException or JsonException ? 400 : 500);
            }
            await r.ExecuteAsync(ctx);
        });

    static async Task<JsonNode> Tijelo(HttpContext ctx)
    {
        var text = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
        try { return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text, CI); }
        catch (JsonException) { return null; }
    }

    /// <summary>Every reply is application/json, written with the field names exactly as given.</summary>
    static IResult Odgovor(object o, int status = 200) =>
        Results.Text(JsonSerializer.Serialize(o, Pisanje), "application/json; charset=utf-8", Encoding.UTF8, status);

    static IResult Neovlasteno() => Odgovor(new { error = "neispravan hash" }, 401);

    static bool Hash(State s, JsonNode b) => Str(b, "Password") == s.MasterHash;

    static string Str(JsonNode b, string ime) => b is JsonObject o ? Zahtjevi.S(o[ime]) : null;

    static int Qi(HttpContext ctx, string ime) => int.TryParse(ctx.Request.Query[ime], out var i) ? i : 0;

    static string B64(string b64) => Encoding.UTF8.GetString(Convert.FromBase64String(b64 ?? ""));

    /// <summary>The web person of a HashMessage whose Poruka is Base64 of OsobaV1 {Ime, Prezime, Lozinka}.</summary>
    static Korisnik Osoba(State s, JsonNode b)
    {
        var o = JsonNode.Parse(B64(Str(b, "Poruka")), CI);
        return s.WebKorisnik(Zahtjevi.S(o?["Ime"]), Zahtjevi.S(o?["Prezime"]), Zahtjevi.S(o?["Lozinka"]));
    }

    /// <summary>A List&lt;Kosara&gt; as basket lines, each code resolved to an item (RobaID 0 = unknown).</summary>
    static List<Stavka> Kosara(State s, JsonNode b, int partner) =>
        (b as JsonArray ?? new JsonArray()).Select((x, i) =>
        {
            var sifra = Zahtjevi.S(x?["SifraKosare"]) ?? "";
            var id = Zahtjevi.I(x?["RobaID"]);
            var r = s.Roba(id) ?? s.Trazi(sifra, partner, out _);
            return new Stavka
            {
                StavkaId = i + 1, Sifra = sifra, RobaID = r?.RobaID ?? 0,
                Kolicina = State.Kolicina(Zahtjevi.S(x?["Kolicina"])), Napomena = Zahtjevi.S(x?["Napomena"]) ?? "",
            };
        }).ToList();
}
