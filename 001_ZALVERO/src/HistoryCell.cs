/*
 * Builds one list row for a saved history item, with the file name and timestamp stacked on the
 * left and the item count on the right. All text comes from bindings, so the row shows whatever
 * object the list assigns as its binding context. A destructive context action passes that same
 * bound object to the history page's static delete method.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO
{
    /// <summary>
    /// Preserve with AllMembers keeps the constructor and members from being stripped by the
    /// Xamarin linker.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class HistoryCell : ViewCell
    {
        public HistoryCell()
        {
            StackLayout _viewWithlayout = new StackLayout();
            StackLayout _itemInfoLayout = new StackLayout();

            StackLayout _fileNameAndDateTimeLayout = new StackLayout();

            Label _fileNameLabel = new Label();
            Label _dateLabel = new Label();
            Label _countLabel = new Label();

            // The pattern prints day.month.year followed by 24-hour time with seconds, and it
            // takes effect only when the bound value is a DateTime.
            _dateLabel.SetBinding(Label.TextProperty, "DateTime", stringFormat: "{0:dd.MM.yyyy HH:mm:ss}");
            _fileNameLabel.SetBinding(Label.TextProperty, "FileName");
            // With a Count of 7 the label reads "Broj stavki: 7".
            _countLabel.SetBinding(Label.TextProperty, "Count", stringFormat: "Broj stavki: {0}");

            _fileNameLabel.TextColor = _dateLabel.TextColor = _countLabel.TextColor = ZALVERO.Shared.Constants.ColorZALVERO.Primary;


            _fileNameLabel.HorizontalOptions = _dateLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
            _countLabel.HorizontalOptions = LayoutOptions.End;
            _dateLabel.FontSize = 12;

            _fileNameAndDateTimeLayout.Orientation = StackOrientation.Vertical;
            _fileNameAndDateTimeLayout.Children.Add(_fileNameLabel);
            _fileNameAndDateTimeLayout.Children.Add(_dateLabel);

            // This column takes the spare width, which pushes the count label, set to End, to the
            // right edge of the row.
            _fileNameAndDateTimeLayout.HorizontalOptions = LayoutOptions.StartAndExpand;

            _itemInfoLayout.Orientation = StackOrientation.Horizontal;
            _itemInfoLayout.Children.Add(_fileNameAndDateTimeLayout);
            _itemInfoLayout.Children.Add(_countLabel);

            _viewWithlayout.BackgroundColor = Color.FromHex("fff");
            _viewWithlayout.Padding = new Thickness(25, 15);
            _viewWithlayout.Children.Add(_itemInfoLayout);

            MenuItem _deleteMenuItem = new MenuItem { Text = "OBRIŠI", IsDestructive = true, IconImageSource = "delete" };
            // Binding to "." makes the parameter the row's whole binding context rather than one
            // of its properties, and the click handler below depends on that.
            _deleteMenuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            ContextActions.Add(_deleteMenuItem);
            // The handler casts the parameter to HistoryItem, so a context of any other type
            // throws InvalidCastException on click, while a null parameter is passed on as null.
            _deleteMenuItem.Clicked += (sender, e) => Pages.History.HistoryPage.DeleteItemFromList((Models.ListViewItem.HistoryItem)((MenuItem)sender).CommandParameter);
            View = _viewWithlayout;
           
        }
    }
}
