using System.Linq;
using Xamarin.Forms;

namespace ZALVERO.Tests
{
    public sealed partial class Aplikacija
    {
        /// <summary>A tap on the text (the redni-th label with it): the nearest tap gesture above it fires, as a renderer would.</summary>
        public void Tapni(string tekst, int redni = 0)
        {
            Cekaj(() => Svi(Vrh).OfType<Label>().Count(l => l.Text == tekst) > redni, "tekst " + tekst);
            Na(() =>
            {
                Element e = Svi(Vrh).OfType<Label>().Where(l => l.Text == tekst).ElementAt(redni);
                while (e is View v && !v.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                    e = e.Parent;
                var pogled = (View)e;
                pogled.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(pogled);
            });
        }

        /// <summary>A hidden picker opened, an item chosen and the picker closed, as Android's picker dialog does.</summary>
        public void Odaberi(Picker picker, string stavka) => Na(() =>
        {
            ((IElementController)picker).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            picker.SelectedIndex = picker.Items.IndexOf(stavka);
            ((IElementController)picker).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        });

        /// <summary>The texts of the labels on the top page.</summary>
        public string[] Tekstovi() => Na(() => Svi(Vrh).OfType<Label>().Select(l => l.Text).Where(t => t != null).ToArray());
    }
}
