/*
 * Client for a server reached over a web socket, with connection settings fetched over HTTP.
 * OpenSocketAsync lazily creates the connection and wires handlers that write either a status word
 * or the received text into the shared CurrentMessage slot. It fetches address, port, header and
 * encrypted credentials, opens the socket, polls until it is open, then subscribes with a "watch
 * channel" command under this instance's session id. PosaljiZahtjev (re)opens when needed, fills
 * the message body for the request type, sends it base64-encoded, and polls CurrentMessage until a
 * handler writes to it, waiting longer for deferred replies.
 */
using ZALVERO.Interfaces;
using ZALVERO.Models;
using ZALVERO.Models.Db;
using ZALVERO.Models.SolnevanJson;
using ZALVERO.Shared;
using ZALVERO.Shared.Constants;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

using Websockets;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO.Extensions
{
    [Preserve(AllMembers = true)]
    public class Komunikator
    {
        /// <summary>
        /// Created on first open and reused; on iOS, CloseSocket and DisposeSocket set it back to
        /// null so the next open builds and wires a fresh connection.
        /// </summary>
        IWebSocketConnection conn;

        private string _sessionId; // stores current sessionId

        /// <summary>
        /// Single slot written by every connection handler and polled by the open and send loops;
        /// an empty string means nothing has arrived since it was last cleared.
        /// </summary>
        private string CurrentMessage { get; set; }

        private string SslPrefix { get; set; }

        private string Adresa { get; set; }

        private string Port { get; set; }

        /// <summary>
        /// Envelope rebuilt after each successful parameter fetch from Zaglavlje and Autorizacija;
        /// PosaljiZahtjev sets its request type and body before each send.
        /// </summary>
        private SocketPoruka SocketPoruka { get; set; }

        private Zaglavlje Zaglavlje { get; set; }

        private Autorizacija Autorizacija { get; set; }

        /// <summary>
        /// Otvaranje socket konekcije ka ZALVERO serveru.
        /// </summary>
        public async Task<string> OpenSocketAsync()
        {

            // Any exception while creating the connection or attaching handlers ends the call with
            // "Error".
            if (conn == null)
            {
                try
                {
                    conn = WebSocketFactory.Create();

                    conn.OnOpened += Conn_OnOpened;
                    conn.OnMessage += Conn_OnMessage;
                    conn.OnLog += Conn_OnLog;
                    conn.OnError += Conn_OnError;
                    conn.OnClosed += Conn_OnClosed;
                    conn.OnDispose += Conn_OnDispose;

                    Zaglavlje = new Zaglavlje();
                    Autorizacija = new Autorizacija();
                }
                catch
                {
                    return "Error";
                }
            }

            // When the socket is already open, or the device reports offline, control skips to the
            // watch command at the end and reports "Open" or "Error".
            if (!conn.IsOpen)
            {
                if (DependencyService.Get<IMessage>().IsOnline())
                {
                    // Cleared so that the word written by the open or error handler can be told
                    // apart from an older value.
                    CurrentMessage = string.Empty;

                    try
                    {
                        // Parameters are fetched on every reopen, so address, port and credentials
                        // follow the current profile.
                        if (!await GetParamAsync())
                        {
                            return "Error: GetParamAsync()";
                        }

                        // Built only after the parameters, so it wraps the filled header and
                        // authorization.
                        SocketPoruka = new SocketPoruka(Zaglavlje, Autorizacija);

                        // socket konekcija
                        conn.Open(SslPrefix + Adresa + ":" + Port, null);

                        // do 10x provjeravamo je li connection otvoren
                        for (int i = 1; i < 11; i++)
                        {
                            if (conn.IsOpen)
                                break;
                            // Delays grow 50, 100, ... 500 ms, so the loop waits at most about
                            // 2.75 s before giving up.
                            await Task.Delay(50 * i);
                        }
                    }
                    catch
                    {
                        return "Error";
                    }

                    conn.Send($@"watch channel {Zaglavlje.PrimateljGrupa} {GetSessionID()}"); // web socket konekcije unutar grupe;
                    // Returns the handler's word, normally "Open" from Conn_OnOpened, rather than
                    // a fixed string.
                    return conn.IsOpen ? CurrentMessage : "Error";
                }
            }

            conn.Send($@"watch channel {Zaglavlje.PrimateljGrupa} {GetSessionID()}"); // web socket konekcije unutar grupe;
            // This path reports the fixed word "Open"; PosaljiZahtjev stops only on results that
            // start with "Error".
            return conn.IsOpen ? "Open" : "Error";
        }

        public string CloseSocket()
        {
            // Cleared first, so the returned value holds only what handlers wrote during Close.
            CurrentMessage = string.Empty;
            if (conn != null)
            {
                if (conn.IsOpen)
                {
                    conn.Close();
                }
            }

            // Only on iOS is the object dropped, forcing a new connection on the next open; on
            // other platforms the same object is reopened.
            if(App.IsiOS && conn != null)
            {
                conn = null;
            }

            return CurrentMessage;
        }

        public string DisposeSocket()
        {
            // Same clearing and iOS reset as CloseSocket, but the connection is disposed instead
            // of closed.
            CurrentMessage = string.Empty;
            if (conn != null)
            {
                conn.Dispose();
            }

            if (App.IsiOS && conn != null)
            {
                conn = null;
            }

            return CurrentMessage;
        }

        private async Task<bool> GetParamAsync()
        {
            // Returns false when no profile URL is set, on a non-success status, or on any
            // exception, including a missing parameter whose FirstOrDefault result is null when
            // .Value is read.
            try
            {
                using (var httpClient = new HttpClient())
                {
                    if (App.CurrentProfil == null || string.IsNullOrWhiteSpace(App.CurrentProfil.UrlAdresa))
                        return false;

                    string uri = App.CurrentProfil.UrlAdresa + "/Osoba/SviParametriV1";
                    // Posts an empty HashMessage and expects a list of name/value parameters in
                    // reply.
                    var parametri = await httpClient.PostAsJsonAsync(uri, new HashMessage());

                    if (parametri.IsSuccessStatusCode)
                    {
                        var parametriList = await parametri.Content.ReadAsAsync<System.Collections.Generic.List<Parameter>>();
                        string ssl = parametriList.FirstOrDefault(p => p.Name == "WebSocket_UseSSL").Value;
                        Adresa = parametriList.FirstOrDefault(p => p.Name == "WebSocket_Adresa").Value;
                        Port = parametriList.FirstOrDefault(p => p.Name == "WebSocket_Port").Value;
                        SslPrefix = ssl == "0" ? "ws://" : "wss://";

                        Zaglavlje.TipPoruke = 1;
                        Zaglavlje.TipZahtjeva = 1;
                        Zaglavlje.NazivPosiljatelja = parametriList.FirstOrDefault(p => p.Name == "WebSocket_NazivKataloga").Value;
                        Zaglavlje.PrimateljGrupa = parametriList.FirstOrDefault(p => p.Name == "WebSocket_Grupa").Value;
                        Zaglavlje.PrimateljKanal = parametriList.FirstOrDefault(p => p.Name == "WebSocket_Kanal").Value;
                        // The reply channel is this instance's session id, the same one used in
                        // the watch command, so answers come back to this socket.
                        Zaglavlje.OdgovorPoslatiNaKanal = GetSessionID();
                        // Login and the upper-cased password are AES-encrypted by the platform
                        // cipher service; a missing password is sent as an encrypted empty string.
                        Autorizacija.Login = DependencyService.Get<IStringCipher>().AESEncryptString(App.CurrentProfil.Login);
                        Autorizacija.Password = DependencyService.Get<IStringCipher>().AESEncryptString(String.IsNullOrEmpty(App.CurrentProfil.WandSifra) ? string.Empty : App.CurrentProfil.WandSifra.ToUpper());
                        Autorizacija.TipKorisnika = parametriList.Where(p => p.Name == "WebSocket_TipKorisnika").FirstOrDefault().Value; ;
                    }

                    return parametri.IsSuccessStatusCode;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Posalji zahtjev na ZALVERO Server preko Web sockeata.
        /// </summary>
        public async Task<string> PosaljiZahtjev(TypeOfZahtjev zahtjevID, string poruka = "", int timeout = 200, int report = 0, object objPoruka = null, string aktivnoSkladiste = "", string posIni = "")
        {
            // A null or closed connection is (re)opened first, and the open result is kept in
            // CurrentMessage for the check below.
            if (conn == null)
            {
                CurrentMessage = await OpenSocketAsync(); ;
            }

            if (!IsOpen)
                CurrentMessage = await OpenSocketAsync(); ;

            // Any open result starting with "Error" stops here and is returned as "Error".
            if (CurrentMessage != null && CurrentMessage.StartsWith("Error", StringComparison.Ordinal))
            {
                return "Error";
            }

            SocketPoruka.Zaglavlje.Zahtjev = zahtjevID;
            switch (zahtjevID)
            {
                case TypeOfZahtjev.UcitajDokument:
                    SocketPoruka.Poruka = new PorukaEmpty();
                    break;

                // Four combinations choose the stock query: report 0 with no warehouse sends the
                // full message; report 1 with no warehouse sends only its Robe part; report 0 with
                // a warehouse sends it with posIni, or with an empty string when posIni is empty.
                // Any other combination, such as report 1 with a warehouse, leaves Poruka as set
                // by the previous request.
                case TypeOfZahtjev.DohvatZaliheRobe:
                    if (report == 0 && string.IsNullOrEmpty(aktivnoSkladiste))
                    {
                        // The name type sent is one above the profile's TipNazivaArtikla, e.g. a
                        // profile value of 0 sends 1.
                        SocketPoruka.Poruka = new PorukaGetZalihaRobe(poruka, App.CurrentProfil.TipNazivaArtikla + 1, string.Empty, string.Empty);
                    }
                    else if (report == 1 && string.IsNullOrEmpty(aktivnoSkladiste))
                    {
                        SocketPoruka.Poruka = new PorukaGetZalihaRobe(poruka, App.CurrentProfil.TipNazivaArtikla + 1, string.Empty, string.Empty).Robe;
                    }
                    else if(report == 0 && !string.IsNullOrEmpty(aktivnoSkladiste) && !string.IsNullOrEmpty(posIni))
                    {
                        SocketPoruka.Poruka = new PorukaGetZalihaRobe(poruka, App.CurrentProfil.TipNazivaArtikla + 1, aktivnoSkladiste, posIni);
                    }
                    else if (report == 0 && !string.IsNullOrEmpty(aktivnoSkladiste))
                    {
                        SocketPoruka.Poruka = new PorukaGetZalihaRobe(poruka, App.CurrentProfil.TipNazivaArtikla + 1, aktivnoSkladiste, string.Empty);
                    }
                    break;

                case TypeOfZahtjev.DohvatStanjaKonta:
                    SocketPoruka.Poruka = new PorukaGetStanjeKonta(1);
                    break;
                // These request types, like the default branch, send the caller's ready-made
                // objPoruka unchanged.
                case TypeOfZahtjev.DohvatIdRobe:
                case TypeOfZahtjev.DohvatIOS:
                case TypeOfZahtjev.PosaljiPOS:
                case TypeOfZahtjev.DohvatiSkladista:
			    case TypeOfZahtjev.DohvatiNalogeZaSlaganje:
                case TypeOfZahtjev.ProvjeriPravaPristupa:
			    case TypeOfZahtjev.PreuzmiNalogeZaSlaganjeIDohvatiStavke:                
                case TypeOfZahtjev.OslobodiNalogeZaSlaganje:
                case TypeOfZahtjev.UcitajNalogeZaSlaganjeZaKorisnika:
                case TypeOfZahtjev.SpremiSlozeneKolicineNalogaZaSlaganje:
                case TypeOfZahtjev.DohvatInfoRobe:
                case TypeOfZahtjev.ProvjeraWandPostavki:                
                case TypeOfZahtjev.ProvjeriSerijskeLotove:
                case TypeOfZahtjev.DohvatInfoRobaPos:
                    SocketPoruka.Poruka = objPoruka;
                    break;

                case TypeOfZahtjev.Echo:
                    SocketPoruka.Poruka = new PorukaEcho(poruka);
                    break;
                
                default:
                    SocketPoruka.Poruka = objPoruka;
                    break;
            }

            // Cleared just before sending, so the first handler write after this point ends the
            // wait.
            CurrentMessage = string.Empty;
            if (IsOpen)
            {
                if (DependencyService.Get<IMessage>().IsOnline())
                {
                    // The envelope's JSON is UTF-8 encoded, base64-encoded, and sent quoted in an
                    // "add channel" command to the target group and channel.
                    string encodedSocket = SerializeAndBase64Object(SocketPoruka.GetJObject());
                    conn.Send($@"add channel {Zaglavlje.PrimateljGrupa} {Zaglavlje.PrimateljKanal} ""{encodedSocket}""");

                    // The default timeout of 200 gives about 10 s (200 × 50 ms); EchoSolnevan's 40
                    // gives about 2 s.
                    for (int i = 0; i < timeout; i++)
                    {
                        // Any handler write ends the wait, including status words such as "Log" or
                        // "Closed", and these are then returned as if they were the reply.
                        if (CurrentMessage != string.Empty)
                            break;
                        await Task.Delay(50);
                    }

                    // A reply carrying a Deferred marker means the real answer follows later: the
                    // slot is cleared and polled with delays of 1, 2, ... 25 s, up to 325 s in
                    // total.
                    if (IsMessageDeffered(CurrentMessage))
                    {
                        CurrentMessage = string.Empty;
                        for (int i = 1; i < 26; i++)
                        {
                            if (CurrentMessage != string.Empty)
                                break;
                            await Task.Delay(1000 * i);
                        }
                    }
                }
            }

            // An empty result means nothing arrived in time, the socket was not open, or the
            // device was offline.
            return CurrentMessage;
        }

        private bool IsMessageDeffered(string input)
        {
            // True only for a reply that decodes, has an Odgovor with no Error, and has Deferred
            // set; empty or unreadable input counts as not deferred.
            if (string.IsNullOrWhiteSpace(input))
                return false;

            SocketResponse sm = ReadSocketResponseMessage(input);
            if (sm == null || sm.SocketPoruka == null || sm.SocketPoruka.Odgovor == null || sm.SocketPoruka.Odgovor.Error != null)
                return false;

            return sm.SocketPoruka.Odgovor.Deferred != null;
        }

        /// <summary>
        /// Citanje poruke iz web socketa.
        /// </summary>
        private SocketResponse ReadSocketResponseMessage(string poruka)
        {
            // Replies are JSON whose "value" field holds base64 of UTF-8 JSON; a missing value or
            // any parse or decode failure gives null.
            try
            {
                if (string.IsNullOrWhiteSpace(poruka))
                    return null;
                JObject message = (JObject)JsonConvert.DeserializeObject(poruka);

                if (message["value"] == null)
                    return null;

                var dataBytes = Convert.FromBase64String(message["value"].Value<string>());
                string json = UnicodeEncoding.UTF8.GetString(dataBytes, 0, dataBytes.Length);
                return JsonConvert.DeserializeObject<SocketResponse>(json);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Decodes the same envelope as ReadSocketResponseMessage but returns only its
        /// "socketporuka" part, re-parsed from text as a JObject; any missing field or bad data
        /// gives null.
        /// </summary>
        public JObject ProcitajProuku(string poruka)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(poruka))
                    return null;
                JObject message = (JObject)JsonConvert.DeserializeObject(poruka);

                var dataBytes = Convert.FromBase64String(message["value"].Value<string>());
                string json = UnicodeEncoding.UTF8.GetString(dataBytes, 0, dataBytes.Length);
                JObject socketPoruka = (JObject)JsonConvert.DeserializeObject(((JObject)JsonConvert.DeserializeObject(json))["socketporuka"].ToString());

                return socketPoruka;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Provjera statusa web sockeat konekcije.
        /// </summary>
        public bool IsOpen => conn?.IsOpen ?? false;

        /// <summary>
        /// Gives the socket URL built from the last fetched parameters; before any fetch the null
        /// parts join to just ":".
        /// </summary>
        public string GetSocketInfo()
        {
            try
            {
                return SslPrefix + Adresa + ":" + Port;
            }
            catch
            {
                return "wss://:";
            }
        }

        /// <summary>
        /// Health check that sends an echo through App.Solnevan with a short timeout of 40. An
        /// empty or "Error" result closes the socket and retries once, and a bare "Open" or "Log"
        /// clears the slot and asks again. Anything still empty or a status word closes the socket
        /// and is returned; a real reply gives "Echo". Either result is replaced by "Connection" if
        /// the device is offline.
        /// </summary>
        public async Task<string> EchoSolnevan()
        {
            try
            {
                if (DependencyService.Get<IMessage>().IsOnline())
                {
                    string echo = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.Echo, "echo", 40);
                    if (string.IsNullOrEmpty(echo) || echo == "Error")
                    {
                        App.Solnevan.CloseSocket();
                        echo = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.Echo, "echo", 40);
                    }
                    else if (echo == "Open" || echo == "Log")
                    {
                        CurrentMessage = string.Empty;
                        echo = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.Echo, "echo", 40);
                    }

                    if (string.IsNullOrEmpty(echo) || echo == "Error" || echo == "Open" || echo == "Log")
                    {
                        App.Solnevan.CloseSocket();
                        return IsOnline(echo);
                    }
                    else
                    {
                        return IsOnline("Echo");
                    }
                }
                else
                {
                    return "Connection";
                }
            }
            catch
            {
                return "Error";
            }
        }

        public string SerializeAndBase64Object(object input)
        {
            string json = JsonConvert.SerializeObject(input);
            string encoded = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(json));
            return encoded;
        }

        /// <summary>
        /// Generated once per instance and then reused, so the watch command and the reply channel
        /// always use the same id.
        /// </summary>
        private string GetSessionID()
        {
            if (string.IsNullOrEmpty(_sessionId))
                _sessionId = Guid.NewGuid().ToString();

            return _sessionId;
        }

        /// <summary>
        /// Passes the input through while online; otherwise it returns "Connection".
        /// </summary>
        private string IsOnline(string input)
        {
            return DependencyService.Get<IMessage>().IsOnline() ? input : "Connection";
        }

        #region EventHandler
        /// <summary>
        /// Each handler overwrites the shared slot, so a later event such as a log line replaces a
        /// reply that has not yet been read.
        /// </summary>
        private void Conn_OnOpened()
        {
            CurrentMessage = "Open";
        }

        private void Conn_OnError(string obj)
        {
            CurrentMessage = "Error";
        }

        private void Conn_OnLog(string obj)
        {
            CurrentMessage = "Log";
        }

        private void Conn_OnMessage(string obj)
        {
            CurrentMessage = obj;
        }

        private void Conn_OnClosed()
        {
            CurrentMessage = "Closed";
        }

        private void Conn_OnDispose(IWebSocketConnection obj)
        {
            CurrentMessage = "Disposed";
        }
        #endregion
    }
}
