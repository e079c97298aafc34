/*
 * Email payload with recipient, sender, subject, HTML or plain message and a Hash. Specialised
 * constructors build subject and body from a stacking order, a receipt preparation or a generic
 * document.
 */
using System;
using ZALVERO.Helpers;
using ZALVERO.Models.NaloziZaSlaganje;
using ZALVERO.Models.PripremePrimki;
using ZALVERO.Models.Shared;
using Xamarin.Forms.Internals;

namespace ZALVERO.Models.Dto
{
    [Preserve(AllMembers = true)]
    public class EmailDto
    {
        public string To { get; set; }
        public string From { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        public string Hash { get; set; }

        public EmailDto()
        {
            // Every constructor sets Hash from DataHelper.GetMasterPass(), so an instance never
            // leaves construction without it.
            Hash = DataHelper.GetMasterPass();
        }

        public EmailDto(string subject, string message)
        {
            Subject = subject;
            Message = message;
            Hash = DataHelper.GetMasterPass();
        }

        public EmailDto(string to, string from, string subject, string message)
        {
            To = to;
            From = from;
            Subject = subject;
            Message = message;
            Hash = DataHelper.GetMasterPass();
        }

        public EmailDto(NalogZaSlaganje nalog)
        {
            // Subject takes the form "NalogZaSlaganje: <Broj> - <PartnerNaziv>". To and From stay
            // null in this and the other model-based constructors.
            Subject = String.Format("{0}: {1} - {2}", "NalogZaSlaganje", nalog.Broj, nalog.PartnerNaziv);
            Message = EmailHelper.GetMessageBodyHTML(nalog);
            Hash = DataHelper.GetMasterPass();
        }

        public EmailDto(PripremaPrimke prp)
        {
            Subject = String.Format("{0}: {1} - {2}", "PripremaPrimke", prp.Broj, prp.PartnerNaziv);
            Message = EmailHelper.GetMessageBodyHTML(prp);
            Hash = DataHelper.GetMasterPass();
        }

        public EmailDto(DokumentBase dok)
        {
            // Subject shows the type name, the partner and DateCreated as two-digit day, month and
            // year plus 24-hour time. A null dok throws before Hash is set.
            Subject = string.Format("{0}: {1} ({2:dd.MM.yy HH:mm})", dok.GetTypeName(), dok.PartnerNaziv, dok.DateCreated);
            Message = EmailHelper.GetMessageBodyHTML(dok);
            Hash = DataHelper.GetMasterPass();
        }
    }
}
