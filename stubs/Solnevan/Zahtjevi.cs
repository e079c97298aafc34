// Solnevan: a stand-in for the app's real back-end. Answers the WebSocket requests (TypeOfZahtjev) from the data.
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Solnevan;

/// <summary>One handler per request number; every answer is the "odgovor" object of the reply.</summary>
internal class Zahtjevi
{
    static readonly JsonNodeOptions CI = new() { PropertyNameCaseInsensitive = true };
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly HashSet<int> Poznati = [1, 6, 8, 9, 10, 11, 12, 14, 15, 16, 17, 22, 24, 25, 26, 27, 28, 29, 30, 31, 32, 33, 34];
    readonly State s;
    Podaci D => s.Data;

    public Zahtjevi(State state) => s = state;

    /// <summary>Handles one text frame: "watch channel G S" (no reply) or "add channel G K "B64"" (one reply frame).</summary>
    public string Obradi(string frame)
    {
        frame = frame.Trim();
        if (!frame.StartsWith("add ", StringComparison.OrdinalIgnoreCase) || !s.KomunikatorRadi) return null;
        JsonNode zaglavlje = null;
        object odgovor;
        try
        {
            int a = frame.IndexOf('"'), b = frame.LastIndexOf('"');
            var json = Encoding.UTF8.GetString(Convert.FromBase64String(frame[(a + 1)..b]));
            var sp = JsonNode.Parse(json, CI)["socketporuka"];
            zaglavlje = sp["zaglavlje"];
            lock (s.Lock) odgovor = Odgovori(I(zaglavlje?["zahtjev"]), sp["autorizacija"], sp["poruka"]);
        }
        catch (Exception e)
        {
            odgovor = Greska("neispravna poruka: " + e.Message);
        }
        var reply = new { socketporuka = new { zaglavlje = zaglavlje?.DeepClone(), odgovor } };
        var b64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(reply, Server.Pisanje)));
        return JsonSerializer.Serialize(new { value = b64 });
    }

    object Odgovori(int z, JsonNode aut, JsonNode p)
    {
        if (z == 7) return new { echo = S(p?["echo"]) ?? "echo" };
        if (z == 4) return UcitajDokument();
        var k = s.Prijava(S(aut?["login"]), S(aut?["password"]));
        if (k == null) return Greska("neispravan korisnik ili lozinka");
        if (Poznati.Contains(z) && !k.Prava.Contains(z)) return NedostajePravo(z);
        return z switch
        {
            1 => ZaliheRobe(p),
            6 => IdRobe(p),
            8 => StanjeKonta(),
            9 => Ios(p),
            10 => PosaljiPos(p, k),
            11 => Skladista(k),
            12 => new { listaNaloga = Slobodni("SLA", S(p?["sifraSkladiste"])).Select(d => Nalog(d, false)).ToList() },
            13 => Prava(p, k),
            14 => new { nalozi = Ids(p?["nalozi"], "nalogid").Select(id => Preuzmi(id, "SLA", k, Nalog)).ToList() },
            15 => new { nalozi = Ids(p?["nalozi"], "nalogid").Select(id => new { NalogId = id, Status = Oslobodi(id, "SLA", k) }).ToList() },
            16 => new { nalozi = Moji("SLA", S(p?["sifraSkladiste"]), k).Select(d => Nalog(d, true, "OK")).ToList() },
            17 => SpremiNaloge(p, k),
            22 => InfoRobe(p),
            23 => Postavke(p),
            24 => SerijskiLot(p),
            25 => InfoRobaPos(p),
            26 => new { Potrazna = KontaTipa("potrazna"), Dugovna = KontaTipa("dugovna") },
            27 => new { listaprp = Slobodni("PRP", S(p?["sifraSkladiste"])).Select(d => Prp(d, false)).ToList() },
            28 => new { listaprp = Ids(p?["listaprp"], "prpid").Select(id => Preuzmi(id, "PRP", k, Prp)).ToList() },
            29 => new { listaprp = Ids(p?["listaprp"], "prpid").Select(id => new { PrpId = id, Status = Oslobodi(id, "PRP", k) }).ToList() },
            30 => new { listaprp = Moji("PRP", S(p?["sifraSkladiste"]), k).Select(d => Prp(d, true, "OK")).ToList() },
            31 => SpremiPrp(p?["prp"], k),
            32 => PretragaPartnera(p),
            33 => Povrat(p, k),
            34 => Promet(),
            _ => Greska($"nepoznat zahtjev {z}"),
        };
    }

    // ---- access and settings ----

    object Prava(JsonNode p, Korisnik k)
    {
        foreach (var n in new[] { I(p?["zahtjevbroj"]), I(p?["pravobroj"]) })
            if (n != 0 && !k.Prava.Contains(n)) return NedostajePravo(n);
        return new { status = "OK" };
    }

    object Postavke(JsonNode p)
    {
        var sve = new Dictionary<string, object>
        {
            ["verzija"] = D.Postavke.Verzija,
            ["novac"] = D.Postavke.Novac,
            ["obavezanunosserijskih"] = D.Postavke.ObavezanUnosSerijskih,
            ["inventura_prikaz_zalihe"] = D.Postavke.InventuraPrikazZalihe,
        };
        var trazene = (p?["postavke"] as JsonArray)?.Select(x => S(x)?.ToLowerInvariant()).ToList();
        return new { postavke = sve.Where(x => trazene == null || trazene.Count == 0 || trazene.Contains(x.Key)).ToDictionary() };
    }

    object UcitajDokument()
    {
        var n = 0;
        foreach (var d in D.Dokumenti.Where(d => d.Vrsta is "NAR" or "INV" && !d.Ucitan)) { d.Ucitan = true; n++; }
        return new { status = "OK", statustext = $"Učitano dokumenata: {n}" };
    }

    object Skladista(Korisnik k) => new
    {
        listaSkladista = D.Skladista.Where(x => k.Skladista.Count == 0 || k.Skladista.Contains(x.Sifra))
            .Select(x => new { x.Sifra, x.Naziv, x.Adresa, x.BrojDecimala, x.Tip }).ToList()
    };

    // ---- items and stock ----

    /// <summary>An item as the app's Roba: stock in the given warehouse (or all) plus Stanja per warehouse.</summary>
    object RobaJson(Roba r, string skladiste, int tipNaziva, decimal kolicina, string ident = null)
    {
        var z = s.Zalihe(r.RobaID, skladiste).ToList();
        return new
        {
            r.RobaID,
            Naziv = r.NazivPo(tipNaziva),
            Ident = ident ?? r.Sifra,
            r.KatBroj,
            r.Barkod,
            r.Sifra,
            Kolicina = kolicina,
            r.OsnPak,
            Rezervirano = z.Sum(x => x.Rezervirano),
            Raspolozivo = z.Sum(x => x.NaStanju - x.Rezervirano),
            r.JM,
            r.VPCijena,
            r.MPCijena,
            r.Akcija,
            r.SerijskiLot,
            Stanja = s.Zalihe(r.RobaID).Select(x =>
            {
                var sk = s.Skladiste(x.Skladiste);
                return new
                {
                    SkladisteID = sk?.SkladisteID ?? 0, Skladiste = x.Skladiste, Naziv = sk?.Naziv ?? "", x.Rezervirano,
                    Raspolozivo = x.NaStanju - x.Rezervirano, x.SkladisnoMjesto, x.KolicinaMin, x.KolicinaOpt, x.KolicinaMax,
                };
            }).ToList(),
        };
    }

    object IdRobe(JsonNode p) => new
    {
        robe = Arr(p?["robe"]).Select(x =>
        {
            var ident = S(x?["ident"]);
            var r = s.Trazi(ident, I(x?["partner"]), out var kol);
            return r == null ? new { RobaID = 0, Ident = ident, Naziv = "Nepoznati artikl", Kolicina = 1m } : RobaJson(r, null, 1, kol, ident);
        }).ToList()
    };

    object ZaliheRobe(JsonNode p)
    {
        // report 1 sends the bare array of {robaid}; otherwise {robe,tipnaziva,aktivnoskladiste,posini}
        var o = p as JsonObject;
        string skl = S(o?["aktivnoskladiste"]), ini = S(o?["posini"]);
        var tip = Math.Max(1, I(o?["tipnaziva"]));
        // Unknown ids (0) get no entry: the app reads one entry per recognised item, in order.
        var odg = new Dictionary<string, object>
        {
            ["robe"] = Arr(o != null ? o["robe"] : p).Select(x => s.Roba(I(x?["robaid"]))).Where(r => r != null)
                .Select(r => RobaJson(r, skl, tip, 1)).ToList(),
        };
        if (!string.IsNullOrEmpty(skl) && !string.IsNullOrEmpty(ini)) DodajPosParametre(odg, ini, skl);
        return odg;
    }

    object InfoRobe(JsonNode p)
    {
        var ident = S(p?["ident"]);
        var r = s.Trazi(ident, I(p?["partnerid"]), out var kol);
        return r == null ? Greska($"Roba '{ident}' nije pronađena.") : new { roba = RobaJson(r, S(p?["skladiste"]), 1, kol, ident) };
    }

    object InfoRobaPos(JsonNode p)
    {
        string ident = S(p?["ident"]), skl = S(p?["aktivnoskladiste"]);
        var r = s.Trazi(ident, 0, out var kol);
        var odg = new Dictionary<string, object>
        {
            ["roba"] = r == null ? new { RobaID = 0, Ident = ident, Naziv = "Nepoznati artikl", Kolicina = 1m } : RobaJson(r, skl, 1, kol, ident),
        };
        DodajPosParametre(odg, S(p?["posini"]), skl);
        return odg;
    }

    void DodajPosParametre(Dictionary<string, object> odg, string posIni, string skladiste)
    {
        var b = D.Blagajne.FirstOrDefault(x => !string.IsNullOrEmpty(posIni) && string.Equals(x.PosIni, posIni, StringComparison.OrdinalIgnoreCase))
            ?? D.Blagajne.FirstOrDefault(x => x.Skladiste == skladiste);
        odg["ZalihaMinus"] = b?.ZalihaMinus ?? 0;
        odg["PrikazRaspoloziveZalihe"] = b?.PrikazRaspoloziveZalihe ?? 0;
    }

    object SerijskiLot(JsonNode p) => new
    {
        serijskilotlista = Arr(p?["serijskilotlista"]).Select(x =>
        {
            string broj = S(x?["broj"]);
            int id = I(x?["robaid"]);
            var lot = s.Roba(id)?.Lotovi.FirstOrDefault(l => string.Equals(l.Broj, broj?.Trim(), StringComparison.OrdinalIgnoreCase));
            return new { broj, robaid = id, status = lot != null ? "OK" : "Nepoznat broj", Rok = Datum(lot?.Rok) };
        }).ToList()
    };

    object PretragaPartnera(JsonNode p)
    {
        string v = S(p?["value"])?.Trim() ?? "";
        bool poOib = !string.Equals(S(p?["type"]), "Naziv", StringComparison.OrdinalIgnoreCase);
        return new
        {
            listapartnera = D.Partneri.Where(x => (poOib ? x.OIB : x.Naziv).Contains(v, StringComparison.OrdinalIgnoreCase)).ToList()
        };
    }

    // ---- picking orders (SLA) and receipt preparations (PRP) ----

    IEnumerable<Dokument> Slobodni(string vrsta, string skl) =>
        D.Dokumenti.Where(d => d.Vrsta == vrsta && d.Status == "Slobodan" && (string.IsNullOrEmpty(skl) || d.Skladiste == skl));

    IEnumerable<Dokument> Moji(string vrsta, string skl, Korisnik k) =>
        D.Dokumenti.Where(d => d.Vrsta == vrsta && d.Status == "Preuzet" && d.Korisnik == k.Login && (string.IsNullOrEmpty(skl) || d.Skladiste == skl));

    /// <summary>Takes a free document for the user (idempotent for the same user); the answer carries its lines.</summary>
    object Preuzmi(int id, string vrsta, Korisnik k, Func<Dokument, bool, string, object> json)
    {
        var d = s.Dokument(id);
        string status = d == null || d.Vrsta != vrsta ? "Nepoznat dokument"
            : d.Status == "Zatvoren" ? "Dokument je već zatvoren"
            : d.Status == "Preuzet" && d.Korisnik != k.Login ? $"Dokument je preuzeo korisnik {d.Korisnik}"
            : "OK";
        if (status != "OK") return vrsta == "SLA" ? new { NalogId = id, Status = status } : new { PrpId = id, Status = status };
        d.Status = "Preuzet";
        d.Korisnik = k.Login;
        return json(d, true, "OK");
    }

    /// <summary>Frees a document the user holds; anything the user does not hold is left as it is.</summary>
    string Oslobodi(int id, string vrsta, Korisnik k)
    {
        var d = s.Dokument(id);
        if (d == null || d.Vrsta != vrsta) return "Nepoznat dokument";
        if (d.Status == "Preuzet" && d.Korisnik == k.Login) { d.Status = "Slobodan"; d.Korisnik = ""; }
        return "OK";
    }

    Dictionary<string, object> Zaglavlje(Dokument d, string idKey, string status)
    {
        var p = s.Partner(d.PartnerID) ?? new Partner();
        var o = new Dictionary<string, object>
        {
            [idKey] = d.Id, ["Broj"] = d.Broj, ["Datum"] = Datum(d.Datum), ["PartnerSifra"] = d.PartnerID, ["PartnerNaziv"] = p.Naziv,
            ["SkladisteSifra"] = d.Skladiste, ["Status"] = status ?? d.Status, ["Napomena"] = d.Napomena,
            ["Adresa1"] = p.Adresa1, ["Adresa2"] = p.Adresa2, ["Grad"] = p.Grad, ["PostanskiBroj"] = p.PostanskiBroj,
        };
        foreach (var kv in d.Zaglavlje) o[kv.Key] = kv.Value;
        return o;
    }

    object DodatneSifre(Roba r, int partnerId) =>
        r.DodatneSifre.Where(x => x.PartnerID == 0 || x.PartnerID == partnerId).Select(x => new { x.Sifra, x.Kolicina }).ToList();

    object Nalog(Dokument d, bool stavke, string status = null)
    {
        var o = Zaglavlje(d, "NalogId", status);
        if (stavke)
            o["Stavke"] = d.Stavke.Select(x =>
            {
                var r = s.Roba(x.RobaID) ?? new Roba { RobaID = x.RobaID };
                return new
                {
                    NalogId = d.Id, x.StavkaId, RobaId = r.RobaID, RedniBroj = x.StavkaId, r.Sifra, r.KatBroj, r.Barkod, r.Naziv, r.Naziv1, r.Naziv2,
                    SkladisnoMjesto = x.SkladisnoMjesto != "" ? x.SkladisnoMjesto : s.Zalihe(r.RobaID, d.Skladiste).FirstOrDefault()?.SkladisnoMjesto ?? "",
                    TrazenaKolicina = x.Kolicina, SlozenaKolicina = x.Obradjeno ?? 0, Zaliha = s.NaStanju(r.RobaID, d.Skladiste),
                    r.SerijskiLot, r.Vrsta, DodatneSifre = DodatneSifre(r, d.PartnerID),
                };
            }).ToList();
        return o;
    }

    object Prp(Dokument d, bool stavke, string status = null)
    {
        var o = Zaglavlje(d, "PrpId", status);
        o["ObavezanUnosSerijskih"] = D.Postavke.ObavezanUnosSerijskih.Contains("PRP");
        if (stavke)
            o["Stavke"] = d.Stavke.Select(x =>
            {
                var r = s.Roba(x.RobaID) ?? new Roba { RobaID = x.RobaID };
                return new
                {
                    PrpId = d.Id, x.StavkaId, RedniBroj = x.StavkaId, RobaId = r.RobaID, r.Sifra, r.KatBroj, r.Barkod, r.Naziv, r.JM,
                    KolicinaVezDok = x.Kolicina, Kolicina = x.Obradjeno ?? 0, r.SerijskiLot, DodatneSifre = DodatneSifre(r, d.PartnerID),
                };
            }).ToList();
        return o;
    }

    /// <summary>WS 17: saves picked quantities, closes the orders and books the goods out of their warehouse.</summary>
    object SpremiNaloge(JsonNode p, Korisnik k)
    {
        var nalozi = Arr(p?["nalozi"]).ToList();
        foreach (var n in nalozi)
        {
            var d = s.Dokument(I(n?["nalogid"]));
            if (d == null || d.Vrsta != "SLA") return new { status = $"Nepoznat nalog {I(n?["nalogid"])}" };
            if (d.Status != "Preuzet" || d.Korisnik != k.Login) return new { status = $"Nalog {d.Broj} nije preuzet od korisnika {k.Login}" };
        }
        foreach (var n in nalozi)
        {
            var d = s.Dokument(I(n["nalogid"]));
            d.Napomena = S(n["napomena"]) ?? d.Napomena;
            foreach (var x in Arr(n["stavke"]))
            {
                var st = d.Stavke.FirstOrDefault(y => y.StavkaId == I(x?["stavkaid"]));
                if (st == null) continue;
                st.Obradjeno = M(x["slozenakolicina"]);
                st.Lotovi = Lotovi(x["serijskilotlista"]);
            }
            foreach (var st in d.Stavke) s.Knjizi(d.Skladiste, st.RobaID, -(st.Obradjeno ?? 0), st.Kolicina);
            d.Status = "Zatvoren";
        }
        return new { status = "OK" };
    }

    /// <summary>WS 31: records received quantities and new lines, closes the PRP and books the goods in.</summary>
    object SpremiPrp(JsonNode p, Korisnik k)
    {
        var d = s.Dokument(I(p?["prpid"]));
        if (d == null || d.Vrsta != "PRP") return new { status = $"Nepoznata priprema primke {I(p?["prpid"])}" };
        if (d.Status != "Preuzet" || d.Korisnik != k.Login) return new { status = $"Priprema primke {d.Broj} nije preuzeta od korisnika {k.Login}" };
        var stavke = Arr(p["stavke"]).ToList();
        var nepoznata = stavke.FirstOrDefault(x => d.Stavke.All(y => y.StavkaId != I(x?["stavkaid"])) && s.Roba(I(x?["robaid"])) == null);
        if (nepoznata != null) return new { status = $"Nepoznata roba {I(nepoznata["robaid"])}" };
        foreach (var x in stavke)
        {
            int id = I(x?["stavkaid"]);
            var st = id > 0 ? d.Stavke.FirstOrDefault(y => y.StavkaId == id) : null;
            if (st == null)
                d.Stavke.Add(st = new Stavka { StavkaId = d.Stavke.Select(y => y.StavkaId).DefaultIfEmpty(0).Max() + 1, RobaID = I(x["robaid"]) });
            st.Obradjeno = M(x["kolicina"]);
            st.Lotovi = Lotovi(x["serijskilotlista"]);
        }
        d.Napomena = S(p["napomena"]) ?? d.Napomena;
        foreach (var st in d.Stavke) s.Knjizi(d.Skladiste, st.RobaID, st.Obradjeno ?? 0);
        d.Status = "Zatvoren";
        return new { status = "OK" };
    }

    // ---- returns and POS ----

    /// <summary>WS 33: creates the return (STO 59 / KOU 68), or appends to dokumentid, and books the goods in.</summary>
    object Povrat(JsonNode p, Korisnik k)
    {
        var z = p?["zaglavlje"];
        int tip = I(z?["tip"]), dokId = I(z?["dokumentid"]);
        string skl = S(z?["skladiste"]), vrsta = tip == 59 ? "STO" : tip == 68 ? "KOU" : null;
        if (vrsta == null) return Greska($"nepoznat tip povrata {tip}");
        if (!k.Prava.Contains(1000 + tip)) return NedostajePravo(1000 + tip);
        if (s.Skladiste(skl) == null) return Greska($"nepoznato skladište '{skl}'");
        var stavke = Arr(p["stavke"]).ToList();
        var nepoznata = stavke.FirstOrDefault(x => s.Roba(I(x?["robaid"])) == null);
        if (nepoznata != null) return new { status = "Greška", statustext = $"Nepoznata roba {I(nepoznata["robaid"])}", dokumentid = dokId };
        var d = dokId > 0 ? s.Dokument(dokId) : null;
        if (d == null || d.Vrsta != vrsta || d.Korisnik != k.Login)
        {
            d = s.NoviDokument(vrsta, I(z["partnerid"]), skl, S(z["napomena"]), "Proknjizen");
            d.Korisnik = k.Login;
        }
        foreach (var x in stavke)
        {
            var st = new Stavka
            {
                StavkaId = d.Stavke.Count + 1, RobaID = I(x["robaid"]), Kolicina = M(x["kolicina"]),
                Napomena = S(x["napomena"]) ?? "", Lotovi = Lotovi(x["serijskilotlista"]),
            };
            d.Stavke.Add(st);
            s.Knjizi(d.Skladiste, st.RobaID, st.Kolicina);
        }
        return new { status = "OK", statustext = "", dokumentid = d.Id };
    }

    /// <summary>WS 10: books the items out of the till's warehouse as a POS document (a repeated guid is ignored).</summary>
    object PosaljiPos(JsonNode p, Korisnik k)
    {
        var b = D.Blagajne.FirstOrDefault(x => string.Equals(x.Sifra, S(p?["sifrapos"]), StringComparison.OrdinalIgnoreCase));
        if (b == null) return Greska($"nepoznata POS blagajna '{S(p?["sifrapos"])}'");
        var guid = S(p["guid"]) ?? "";
        if (guid != "" && D.Dokumenti.Any(d => d.Vrsta == "POS" && d.Guid == guid))
            return new { status = "OK", statustext = "Dokument je već zaprimljen." };
        var robe = Arr(p["robe"]).ToList();
        var nepoznata = robe.FirstOrDefault(x => s.Roba(I(x?["robaid"])) == null);
        if (nepoznata != null) return Greska($"nepoznata roba {I(nepoznata["robaid"])}");
        var d = s.NoviDokument("POS", 0, b.Skladiste, S(p["opis"]), "Proknjizen");
        d.Guid = guid;
        d.Blagajna = b.Sifra;
        d.Korisnik = k.Login;
        foreach (var x in robe)
        {
            var r = s.Roba(I(x["robaid"]));
            d.Stavke.Add(new Stavka { StavkaId = d.Stavke.Count + 1, RobaID = r.RobaID, Kolicina = M(x["kolicina"]), Cijena = r.MPCijena });
            s.Knjizi(b.Skladiste, r.RobaID, -M(x["kolicina"]));
        }
        return new { status = "OK", statustext = "" };
    }

    // ---- manager reports ----

    object Info(DateTime t) => new
    {
        DateCached = t.ToString("dd.MM.yyyy", Inv), TimeCached = t.ToString("HH:mm:ss", Inv), ActiveYear = t.Year.ToString(Inv),
    };

    /// <summary>WS 34: today's takings per till from the POS documents.</summary>
    object Promet()
    {
        var danas = DateTime.Today.ToString("yyyy-MM-dd", Inv);
        return new
        {
            DnevniPrometi = D.Blagajne.Select(b => new
            {
                b.Sifra, b.Naziv,
                Iznos = Math.Round(D.Dokumenti.Where(d => d.Vrsta == "POS" && d.Blagajna == b.Sifra && d.Datum == danas).SelectMany(d => d.Stavke).Sum(x => x.Kolicina * x.Cijena), 2),
            }).ToList(),
            Info = Info(DateTime.Now),
        };
    }

    object KontaTipa(string tip) => D.Konta.Where(k => k.Tip == tip).Select(k => new { Konto = k.Sifra, k.Naziv }).ToList();

    /// <summary>WS 8: bank account balances from the ledger, as an encrypted payload.</summary>
    object StanjeKonta()
    {
        var konta = D.Konta.Where(k => k.Tip == "banka").Select(k =>
        {
            var kn = D.Knjizenja.Where(x => x.Konto == k.Sifra).ToList();
            return new { Konto = k.Sifra, k.Naziv, k.Naziv1, Dug = kn.Sum(x => x.Dug), Pot = kn.Sum(x => x.Pot), k.Vrsta };
        }).ToList();
        return new { encryptedPayload = s.Aes(JsonSerializer.Serialize(konta, Server.Pisanje)), info = Info(DateTime.Now) };
    }

    /// <summary>WS 9: akcija 1 info of the cached report, 2 generate (new info), 3 fetch the cached one.</summary>
    object Ios(JsonNode p)
    {
        int report = 1, akcija = 1;
        string konto = "";
        foreach (var n in Arr(p?["ios"]))
        {
            if (n?["report"] != null) report = I(n["report"]);
            if (n?["akcija"] != null) akcija = I(n["akcija"]);
            if (n?["konto"] != null) konto = S(n["konto"]) ?? "";
        }
        if (konto == "") konto = D.Konta.FirstOrDefault(k => k.Tip == "potrazna")?.Sifra ?? "";
        var key = $"{report}|{konto}";
        var ima = s.Izvjestaji.TryGetValue(key, out var c);
        if (akcija == 1)
            return new { info = ima ? Info(c.Vrijeme) : new { DateCached = "", TimeCached = "", ActiveYear = DateTime.Today.Year.ToString(Inv) } };
        if (akcija == 2 || !ima)
        {
            var t = DateTime.Now;
            t = t.AddTicks(-(t.Ticks % TimeSpan.TicksPerSecond));
            if (ima && t <= c.Vrijeme) t = c.Vrijeme.AddSeconds(1);
            s.Izvjestaji[key] = c = (t, s.Aes(JsonSerializer.Serialize(Izvjestaj(report, konto), Server.Pisanje)));
        }
        return new { encryptedPayload = c.Payload, info = Info(c.Vrijeme) };
    }

    /// <summary>Per partner on the account: IOS (debit, credit, overdue, balance) or ageing buckets (report 2).</summary>
    object Izvjestaj(int report, string konto)
    {
        bool dugovna = D.Konta.FirstOrDefault(k => k.Sifra == konto)?.Tip == "dugovna";
        string[] naslovi = report == 2
            ? ["Dospjelo", "Do 30 dana", "31 - 60 dana", "61 - 90 dana", "Preko 90 dana", "", "", "", "", "", "Nedospjelo", "Ukupno"]
            : ["Duguje", "Potražuje", "", "", "", "", "", "", "", "", "Dospjelo", "Saldo"];
        var redovi = new List<Dictionary<string, object>>();
        foreach (var g in D.Knjizenja.Where(x => x.Konto == konto && x.PartnerID != 0).GroupBy(x => x.PartnerID))
        {
            // open items: payments settle the oldest invoices first
            var iznosi = g.Select(x => (Dosp: DateTime.Parse(x.Dospijece, Inv), Iznos: dugovna ? x.Pot - x.Dug : x.Dug - x.Pot)).ToList();
            var placeno = -iznosi.Where(x => x.Iznos < 0).Sum(x => x.Iznos);
            var iz = new decimal[12];
            foreach (var (dosp, iznos) in iznosi.Where(x => x.Iznos > 0).OrderBy(x => x.Dosp))
            {
                var otvoreno = Math.Max(0, iznos - placeno);
                placeno -= iznos - otvoreno;
                var dana = (DateTime.Today - dosp).Days;
                int stupac = report == 2
                    ? (dana <= 0 ? 10 : dana <= 30 ? 1 : dana <= 60 ? 2 : dana <= 90 ? 3 : 4)
                    : (dana > 0 ? 10 : -1);
                if (stupac >= 0) iz[stupac] += otvoreno;
                if (report == 2 && dana > 0) iz[0] += otvoreno;
            }
            if (report != 2) { iz[0] = g.Sum(x => x.Dug); iz[1] = g.Sum(x => x.Pot); }
            iz[11] = iznosi.Sum(x => x.Iznos);
            redovi.Add(Redak($"{g.Key}", s.Partner(g.Key)?.Naziv ?? "", iz, $"{report}-{konto}-{g.Key}"));
        }
        var nk = Redak("Šifra", "Partner", null, null);
        for (int i = 0; i < 12; i++) nk[$"Iznos{i + 1:D2}"] = naslovi[i];
        nk.Remove("Unique");
        return new { NasloviKolona = nk, Statistika = redovi };
    }

    static Dictionary<string, object> Redak(string sifra, string naziv, decimal[] iz, string unique)
    {
        var o = new Dictionary<string, object> { ["Sifra"] = sifra, ["Naziv"] = naziv, ["Unique"] = unique };
        for (int i = 0; i < 12; i++) o[$"Iznos{i + 1:D2}"] = iz?[i];
        return o;
    }

    // ---- helpers ----

    static object Greska(string poruka) => new { error = poruka };
    static object NedostajePravo(int pravo) => new { error = "nedostaje pravo", requiredRight = pravo };

    static List<LotKolicina> Lotovi(JsonNode n) =>
        Arr(n).Select(x => new LotKolicina { Broj = S(x?["broj"]) ?? "", Kolicina = M(x?["kolicina"]) }).ToList();

    static IEnumerable<int> Ids(JsonNode n, string ime) => Arr(n).Select(x => I(x?[ime]));

    static IEnumerable<JsonNode> Arr(JsonNode n) => n as JsonArray ?? new JsonArray();

    /// <summary>yyyy-MM-dd → dd.MM.yyyy (as the app shows dates); empty stays empty.</summary>
    static string Datum(string iso) =>
        DateTime.TryParse(iso, Inv, DateTimeStyles.None, out var d) ? d.ToString("dd.MM.yyyy", Inv) : "";

    internal static string S(JsonNode n) =>
        n is JsonValue v ? (v.TryGetValue<string>(out var t) ? t : v.ToJsonString()) : null;

    internal static decimal M(JsonNode n) =>
        decimal.TryParse(S(n), NumberStyles.Float, Inv, out var d) ? d : 0;

    internal static int I(JsonNode n) => (int)M(n);
}
