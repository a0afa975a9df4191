/*
 * Builds, in code, the visual row for one customer in the popup's list: a small round badge
 * showing the customer's abbreviation, next to the name and a "group - plant" line, all wrapped in
 * a DevExpress SwipeContainer. The text bindings read NameAbbreviation, Name, Group and Plant from
 * the row's data item. Tapping the row and the swipe action both find the enclosing
 * PopUpToSelectCostumer through a FindAncestor relative source. Each passes the row's own item as
 * its command parameter. The method returns the finished container typed as object.
 */
using DevExpress.XamarinForms.CollectionView;
using System.ComponentModel;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SwipeItem = DevExpress.XamarinForms.CollectionView.SwipeItem;

namespace GEOS.Views.HRM.Expenses
{
    public partial class PopUpToSelectCostumer : Rg.Plugins.Popup.Pages.PopupPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Each call builds a new, separate view tree, so no control is shared between rows.
        /// </summary>
        private object LoadCustomerItemTemplate()
        {
            var parent = new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1
            };
            // The row's binding context is the customer item, so the command is looked up on the
            // nearest PopUpToSelectCostumer ancestor instead. Without the relative source,
            // "CustomerTapped" would be resolved on the item.
            parent.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("CustomerTapped", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(PopUpToSelectCostumer))));
            // The "." path binds the whole item, so the command receives the tapped customer
            // object itself rather than one of its properties.
            parent.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

            Label abbreviationLabel = new Label()
            {
                FontSize = 13,
                Padding = Device.RuntimePlatform == Device.Android ? new Thickness(-4d) : new Thickness(0d),
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(-7.5d) : new Thickness(0d),
                TextColor = (Color)Application.Current.Resources["Primary"],
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
            };
            abbreviationLabel.SetBinding(Label.TextProperty, "NameAbbreviation");

            Frame frame = new Frame()
            {
                CornerRadius = Device.RuntimePlatform == Device.Android ? 50f : Device.RuntimePlatform == Device.iOS ? 26.5f : -1f,
                BackgroundColor = Color.LightGray,
                BorderColor = (Color)Application.Current.Resources["Primary"],
                HeightRequest = 15,
                WidthRequest = 15,
                IsClippedToBounds = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HasShadow = false,
                Content = abbreviationLabel
            };
            // Column 0 is the "auto" column defined on the grid below, so the badge takes only as
            // much width as it needs.
            Grid.SetColumn(frame, 0);

            Label nameLabel = new Label()
            {
                FontSize = 18,
                TextColor = (Color)Application.Current.Resources["Primary"],
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");

            Label groupLabel = new Label()
            {
                FontSize = 13,
                TextColor = Color.DarkGray,
                FontAttributes =  new FontAttributesConverter().ConvertFromInvariantString("Bold") as FontAttributes? ?? FontAttributes.None,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            groupLabel.SetBinding(Label.TextProperty, "Group");

            Label plantLabel = new Label()
            {
                FontSize = 13,
                TextColor = Color.DarkGray,
                FontAttributes =  new FontAttributesConverter().ConvertFromInvariantString("Bold") as FontAttributes? ?? FontAttributes.None,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            plantLabel.SetBinding(Label.TextProperty, "Plant");

            StackLayout stackLayoutFirst = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(5),
                Spacing = -1,
                Children = {
                    nameLabel,
                    new StackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            groupLabel,
                            new Label()
                            {
                                Text = "-",
                                TextColor = Color.DarkGray,
                                FontSize = 13,
                                FontAttributes =  new FontAttributesConverter().ConvertFromInvariantString("Bold") as FontAttributes? ?? FontAttributes.None,
                            },
                            plantLabel
                        }
                    }
                }
            };
            Grid.SetColumn(stackLayoutFirst, 1);

            Grid grid = new Grid()
            {
                ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("auto,*"),
                Children = {
                    frame,
                    stackLayoutFirst
                }
            };

            SwipeItem swipeItem = new SwipeItem
            {
                FontSize = 15,
                BackgroundColor = Color.Red,
                FontColor = Color.White,
            };
            // The caption is bound to the value the TranslateExtension supplies for the "Exclude"
            // key, obtained without a service provider.
            swipeItem.SetBinding(SwipeItem.CaptionProperty, new TranslateExtension() { Text = "Exclude" }.ProvideValue(null));
            // Uses the same ancestor lookup as the tap command, so the swipe action is handled by
            // the popup rather than by the customer item.
            swipeItem.SetBinding(SwipeItemBase.CommandProperty, new Binding("SwipeCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(PopUpToSelectCostumer))));
            swipeItem.SetBinding(SwipeItemBase.CommandParameterProperty, new Binding("."));

            SwipeContainer swipeContainer = new SwipeContainer()
            {
                ItemView = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = 7,
                    Children =
                    {
                        grid
                    },
                    GestureRecognizers = { parent }
                }
            };
            // As an end item, the red action appears when the row is swiped from its trailing
            // edge.
            swipeContainer.EndSwipeItems.Add(swipeItem);

            return swipeContainer;
        }
    }
}
