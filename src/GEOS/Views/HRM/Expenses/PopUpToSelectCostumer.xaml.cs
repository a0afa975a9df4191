/*
 * Builds the customer-picker popup sheet in code: a search bar, a recents header with a link to
 * load the complete list, two customer lists in one grid cell, and a cancel footer. All visible
 * text comes from translation bindings, and colours and font sizes come from application
 * resources, both fetched through the two helpers below. Unsourced bindings such as
 * CustomersToDisplay resolve against the page's binding context.
 */
using DevExpress.XamarinForms.CollectionView;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using System.ComponentModel;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpToSelectCostumer : PopupPage, INotifyPropertyChanged
    {
        #region PoPup Configurations
        /// <summary>
        /// Builds the sheet in code; both customer lists share grid row 2 and the same
        /// CustomersToDisplay source, so RecentsVisible and AllListVisible must never both be true.
        /// </summary>
        private void InitializeComponent()
        {
            CloseWhenBackgroundIsClicked = false;
            Animation = new ScaleAnimation
            {
                PositionIn = MoveAnimationOptions.Bottom,
                PositionOut = MoveAnimationOptions.Bottom,
                DurationIn = 400,
                DurationOut = 300,
                EasingIn = Easing.SinOut,
                EasingOut = Easing.SinIn,
                HasBackgroundAnimation = true
            };

            var mainLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var frame = new Frame
            {
                CornerRadius = 20f,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 550d
            };

            var grid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            // Search
            var searchBar = new SearchBar
            {
                Margin = new Thickness(0d, -15d, 0d, -5d),
                PlaceholderColor = (Color)StaticResource("Primary"),
                TextColor = (Color)StaticResource("Primary"),
                FontSize = (double)StaticResource("fontBoxes"),
                BackgroundColor = Color.Transparent
            };
            searchBar.SetBinding(SearchBar.PlaceholderProperty, Translate("SearchName"));
            searchBar.TextChanged += SearchBar_TextChanged;
            grid.Children.Add(searchBar);

            // Recents header
            var recentsHeader = new StackLayout
            {
                Margin = new Thickness(0d, 5d, 0d, 0d)
            };
            recentsHeader.SetBinding(VisualElement.IsVisibleProperty, new Binding("RecentsVisible"));
            Grid.SetRow(recentsHeader, 1);

            var loadCompleteListLabel = new Label
            {
                FontSize = (double)StaticResource("fontBoxes"),
                TextColor = (Color)StaticResource("Secondary")
            };
            loadCompleteListLabel.SetBinding(Label.TextProperty, Translate("LoadCompleteList"));
            TouchEffect.SetPressedOpacity(loadCompleteListLabel, 0.2);
            var loadMoreTap = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            loadMoreTap.Tapped += LoadMore_Tapped;
            loadCompleteListLabel.GestureRecognizers.Add(loadMoreTap);
            recentsHeader.Children.Add(loadCompleteListLabel);

            var recentsLabel = new Label
            {
                FontAttributes = FontAttributes.Italic,
                FontSize = (double)StaticResource("popupsTitles")
            };
            recentsLabel.SetBinding(Label.TextProperty, Translate("Recents"));
            recentsHeader.Children.Add(recentsLabel);

            var separator = new BoxView
            {
                HeightRequest = 1d,
                BackgroundColor = Color.LightGray
            };
            recentsHeader.Children.Add(separator);
            grid.Children.Add(recentsHeader);

            // Recent customers
            var recentsCollection = new DXCollectionView();
            recentsCollection.SetBinding(DXCollectionView.ItemsSourceProperty, new Binding("CustomersToDisplay"));
            recentsCollection.SetBinding(VisualElement.IsVisibleProperty, new Binding("RecentsVisible"));
            recentsCollection.ItemTemplate = new DataTemplate(LoadCustomerItemTemplate);
            Grid.SetRow(recentsCollection, 2);
            grid.Children.Add(recentsCollection);

            // Complete list
            var customersCollection = new CollectionView();
            customersCollection.SetBinding(ItemsView.ItemsSourceProperty, new Binding("CustomersToDisplay"));
            customersCollection.SetBinding(VisualElement.IsVisibleProperty, new Binding("AllListVisible"));
            customersCollection.ItemTemplate = new DataTemplate(CreateCustomerItemView);
            Grid.SetRow(customersCollection, 2);
            grid.Children.Add(customersCollection);

            // Footer
            var footer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0d, 0d, 0d, -15d),
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(footer, 3);

            var tapSelectLabel = new Label
            {
                Padding = new Thickness(4d),
                FontSize = (double)StaticResource("dropDownItemFontSize"),
                TextColor = (Color)StaticResource("Primary"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            tapSelectLabel.SetBinding(Label.TextProperty, Translate("TapSelect"));
            footer.Children.Add(tapSelectLabel);

            var cancelButton = new Button();
            if (Device.RuntimePlatform == Device.Android)
            {
                cancelButton.HeightRequest = 45d;
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                cancelButton.HeightRequest = 48.5d;
            }
            if (Device.RuntimePlatform == Device.iOS)
            {
                cancelButton.WidthRequest = 80d;
            }
            cancelButton.SetBinding(Button.TextProperty, Translate("Cancel"));
            cancelButton.Clicked += Close_Button;
            footer.Children.Add(cancelButton);
            grid.Children.Add(footer);

            frame.Content = grid;
            mainLayout.Children.Add(frame);
            Content = mainLayout;
        }

        /// <summary>
        /// Every placeholder, label and button caption in the sheet gets its text through this
        /// helper.
        /// </summary>
        private static BindingBase Translate(string key)
        {
            // Passing null as the service provider assumes TranslateExtension ignores it.
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private static object StaticResource(string key)
        {
            // Throws KeyNotFoundException if the key is missing from application resources.
            return Application.Current.Resources[key];
        }
        #endregion
    }
}
