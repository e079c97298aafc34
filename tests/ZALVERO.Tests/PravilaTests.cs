/*
 * Checks how DataHelper.NapuniStavke turns semicolon-separated basket lines into Kosara items
 * under Croatian number formatting.
 */
using System.Globalization;
using Xunit;
using ZALVERO;
using ZALVERO.Helpers;

namespace ZALVERO.Tests
{
    /// <summary>Rules the order and stock-count jobs rest on.</summary>
    public class PravilaTests
    {
        [Fact]
        public void BasketFileLinesBecomeKosaraWithTheirFields()
        {
            // Croatian culture uses a decimal comma, so "2,5" parses and quantities are formatted
            // as "2,50".
            App.CurrentCulture = new CultureInfo("hr-HR");

            // The empty line is dropped, giving 3 items from 4 inputs. Fields 4 and 5 are not
            // checked, and Naziv, RobaID and JM come from the seventh to ninth fields.
            var kosara = DataHelper.NapuniStavke(new[] { "A1;2,5;S;1;nap;10;Olovka;15;kom", "B2;3", "", "samo" });

            Assert.Equal(3, kosara.Count);
            Assert.Equal(("A1", "2,50", "S", "1", "Olovka", 15, "kom"), (kosara[0].SifraKosare, kosara[0].Kolicina, kosara[0].Izvor, kosara[0].Index, kosara[0].Naziv, kosara[0].RobaID, kosara[0].JM));
            // A two-field line formats "3" as "3,00" and leaves Izvor empty and JM as "-".
            Assert.Equal(("B2", "3,00", "", "-"), (kosara[1].SifraKosare, kosara[1].Kolicina, kosara[1].Izvor, kosara[1].JM));
            // A code without a quantity keeps Kolicina empty rather than formatting a zero.
            Assert.Equal(("samo", ""), (kosara[2].SifraKosare, kosara[2].Kolicina));
        }
    }
}
