/*
 * Builds the purchase-order page in code: toolbar items, a five-row grid (banner, status and
 * supplier, order lines, count, totals and comments footer) and a decline popup, each bound by
 * property name to the page's binding context.
 */
using DevExpress.XamarinForms.CollectionView;
using DevExpress.XamarinForms.Editors;
using DevExpress.XamarinForms.Popup;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Image = Xamarin.Forms.Image;

namespace GEOS.Views.SRM
{
    public partial class InfoPOPage : ContentPage
    {
        private static readonly Color AccentBlue = Color.FromHex("#00509F");

        /// <summary>
        /// Casts an application-wide resource to the requested type, so a missing key or mismatched
        /// type fails here.
        /// </summary>
        private static T Resource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }

        private static BindingBase Translate(string key)
        {
            // Gets a translated-text binding by calling the extension directly, passing no service
            // provider.
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private void InitializeComponent()
        {
            this.SetBinding(TitleProperty, "Title");

            var backButtonBehavior = new BackButtonBehavior();
            if (Device.RuntimePlatform == Device.iOS)
                backButtonBehavior.IconOverride = "ic_arrow_back_ios";
            Shell.SetBackButtonBehavior(this, backButtonBehavior);

            var plusItem = new ToolbarItem
            {
                IconImageSource = "ic_plus_white",
                Order = ToolbarItemOrder.Primary
            };
            plusItem.SetBinding(MenuItem.CommandProperty, "PlusClick");
            ToolbarItems.Add(plusItem);

            var openPdfItem = new ToolbarItem();
            openPdfItem.SetBinding(MenuItem.TextProperty, Translate("OpenPDF"));
            openPdfItem.Order = ToolbarItemOrder.Secondary;
            openPdfItem.SetBinding(MenuItem.CommandProperty, "OpenPDF");
            ToolbarItems.Add(openPdfItem);

            var conversionItem = new ToolbarItem();
            conversionItem.SetBinding(MenuItem.TextProperty, "ShowHideConversionText");
            conversionItem.Order = ToolbarItemOrder.Secondary;
            conversionItem.SetBinding(MenuItem.CommandProperty, "ShowHideConversion");
            ToolbarItems.Add(conversionItem);

            var mainGrid = new Grid
            {
                Padding = new Thickness(10, 7.5, 10, 5)
            };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.SetBinding(IsVisibleProperty, "IsVisible");

            // Impersonation banner
            var impersonateFrame = new Frame
            {
                BackgroundColor = AccentBlue,
                HeightRequest = -10,
                Margin = new Thickness(-10, -7.5, -10, 5)
            };
            impersonateFrame.SetBinding(IsVisibleProperty, "IsImpersonate");
            var impersonateStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(-15)
            };
            impersonateStack.Children.Add(new Label
            {
                TextColor = Color.White,
                Text = "Impersonate:",
                FontSize = 14,
                FontAttributes = FontAttributes.Bold
            });
            var impersonateUserLabel = new Label
            {
                TextColor = Color.White,
                FontSize = 14
            };
            impersonateUserLabel.SetBinding(Label.TextProperty, "ImpersonateUser");
            impersonateStack.Children.Add(impersonateUserLabel);
            impersonateFrame.Content = impersonateStack;
            mainGrid.Children.Add(impersonateFrame);

            // Status and supplier
            var headerGrid = new Grid
            {
                Margin = new Thickness(0, -2.5, 0, 0)
            };
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = 26 });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            Grid.SetRow(headerGrid, 1);

            var statusFrame = new Frame
            {
                CornerRadius = 5,
                HasShadow = false
            };
            statusFrame.SetBinding(BackgroundColorProperty, "StatusColor");
            var statusLabel = new Label();
            statusLabel.SetBinding(Label.TextProperty, "StatusName");
            statusLabel.SetBinding(Label.TextColorProperty, new Binding("StatusColor", converter: Resource<IValueConverter>("ColorContrastConverter")));
            statusLabel.FontSize = Resource<double>("dropDownItemFontSize");
            if (Device.RuntimePlatform == Device.Android)
                statusLabel.Margin = new Thickness(0, -18.5, 0, -2);
            else if (Device.RuntimePlatform == Device.iOS)
                statusLabel.Margin = new Thickness(0, -16, 0, -2);
            statusLabel.HorizontalOptions = LayoutOptions.Center;
            statusLabel.VerticalOptions = LayoutOptions.Center;
            statusLabel.LineBreakMode = LineBreakMode.NoWrap;
            statusFrame.Content = statusLabel;
            headerGrid.Children.Add(statusFrame);

            var supplierCombo = new ComboBoxEdit
            {
                ApplyItemTemplateToSelectedItem = true
            };
            Grid.SetRow(supplierCombo, 1);
            supplierCombo.SetBinding(ComboBoxEdit.SelectedItemProperty, "SupplierToDisplay");
            supplierCombo.SetBinding(EditBase.LabelTextProperty, Translate("Supplier"));
            supplierCombo.IconColor = Color.Transparent;
            supplierCombo.FocusedBorderColor = AccentBlue;
            supplierCombo.FocusedLabelColor = AccentBlue;
            supplierCombo.FocusedBorderThickness = 1.5;
            supplierCombo.ItemTemplate = CreateSupplierItemTemplate();
            headerGrid.Children.Add(supplierCombo);
            mainGrid.Children.Add(headerGrid);

            // Order lines
            var itemsView = new DXCollectionView();
            itemsView.SetBinding(DXCollectionView.ItemsSourceProperty, "InfoPOToDisplay");
            Grid.SetRow(itemsView, 2);
            CornerRadiusEffect.SetCornerRadius(itemsView, new CornerRadius(5));
            itemsView.ItemTemplate = new DataTemplate(LoadInfoPOTemplate);
            mainGrid.Children.Add(itemsView);

            var quantityLabel = new Label
            {
                FontSize = Resource<double>("dropDownItemFontSize"),
                Margin = new Thickness(0, -5),
                TextColor = Resource<Color>("Secondary"),
                HorizontalTextAlignment = TextAlignment.End
            };
            quantityLabel.SetBinding(Label.TextProperty, "QuantityPOsText");
            Grid.SetRow(quantityLabel, 3);
            mainGrid.Children.Add(quantityLabel);

            // Totals, remarks and comments
            var footerGrid = new Grid();
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = 80 });
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = 60 });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
            Grid.SetRow(footerGrid, 4);

            var currencyCombo = new ComboBoxEdit
            {
                ApplyItemTemplateToSelectedItem = true
            };
            Grid.SetColumn(currencyCombo, 0);
            currencyCombo.SetBinding(EditBase.LabelTextProperty, Translate("Currency"));
            currencyCombo.SetBinding(ComboBoxEdit.SelectedItemProperty, "CurrentCurrency");
            currencyCombo.IconColor = Color.Transparent;
            currencyCombo.FocusedBorderColor = AccentBlue;
            currencyCombo.FocusedLabelColor = AccentBlue;
            currencyCombo.FocusedBorderThickness = 1.5;
            currencyCombo.ItemTemplate = CreateCurrencyItemTemplate();
            footerGrid.Children.Add(currencyCombo);

            var totalGrid = new Grid
            {
                RowSpacing = 0
            };
            totalGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            totalGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetColumn(totalGrid, 1);

            var totalEdit = new NumericEdit
            {
                IsReadOnly = true
            };
            totalEdit.SetBinding(NumericEdit.SuffixProperty, "SymbolCurrency");
            totalEdit.SetBinding(NumericEdit.ValueProperty, "TotalPO");
            totalEdit.SetBinding(EditBase.LabelTextProperty, Translate("Amount"));
            totalEdit.TextFontAttributes = FontAttributes.Bold;
            totalEdit.TextFontSize = 18;
            totalEdit.AffixFontSize = 18;
            totalEdit.AffixFontAttributes = FontAttributes.Bold;
            totalEdit.DisplayFormat = "N2";
            totalGrid.Children.Add(totalEdit);

            var convertedLabel = new Label
            {
                Margin = new Thickness(0, 0, 5, -10),
                FontSize = Resource<double>("dropDownItemFontSize"),
                HorizontalOptions = LayoutOptions.End,
                TextColor = Resource<Color>("Secondary")
            };
            convertedLabel.SetBinding(Label.TextProperty, "TotalPOConverted");
            Grid.SetRow(convertedLabel, 1);
            convertedLabel.SetBinding(IsVisibleProperty, "ConversionVisible");
            totalGrid.Children.Add(convertedLabel);
            footerGrid.Children.Add(totalGrid);

            var remarksEdit = new MultilineEdit();
            Grid.SetRow(remarksEdit, 1);
            Grid.SetColumnSpan(remarksEdit, 2);
            remarksEdit.SetBinding(TextEditBase.TextProperty, "Remarks");
            remarksEdit.SetBinding(EditBase.LabelTextProperty, Translate("Remarks"));
            remarksEdit.IsReadOnly = true;
            remarksEdit.TextFontSize = Resource<double>("dropDownItemFontSize");
            remarksEdit.FocusedBorderColor = AccentBlue;
            remarksEdit.FocusedLabelColor = AccentBlue;
            remarksEdit.FocusedBorderThickness = 1.5;
            footerGrid.Children.Add(remarksEdit);

            var commentsFrame = new Frame
            {
                Margin = new Thickness(0, 7.5, 0, 5),
                CornerRadius = 5,
                BorderColor = AccentBlue,
                HasShadow = false,
                Padding = new Thickness(10, 5)
            };
            Grid.SetRow(commentsFrame, 2);
            Grid.SetColumnSpan(commentsFrame, 2);
            TouchEffect.SetPressedOpacity(commentsFrame, 0.65);
            var commentsTap = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            commentsTap.SetBinding(TapGestureRecognizer.CommandProperty, "OpenCommentsSection");
            commentsFrame.GestureRecognizers.Add(commentsTap);

            var commentsGrid = new Grid();
            commentsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 25 });
            commentsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            commentsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            commentsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            commentsGrid.Children.Add(new Image
            {
                Source = "ic_drawer_comments_blue.png",
                VerticalOptions = LayoutOptions.Center
            });

            var commentsLabel = new Label();
            Grid.SetColumn(commentsLabel, 1);
            commentsLabel.SetBinding(Label.TextProperty, Translate("Comments"));
            commentsLabel.FontSize = Resource<double>("fontBoxes");
            commentsLabel.TextColor = Resource<Color>("Primary");
            commentsLabel.VerticalOptions = LayoutOptions.Center;
            commentsGrid.Children.Add(commentsLabel);

            var commentsBadge = new BoxView
            {
                BackgroundColor = Resource<Color>("Primary"),
                HeightRequest = 27.5,
                WidthRequest = 27.5,
                CornerRadius = new CornerRadius(13.75),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(commentsBadge, 2);
            commentsGrid.Children.Add(commentsBadge);

            var totalCommentsLabel = new Label();
            Grid.SetColumn(totalCommentsLabel, 2);
            totalCommentsLabel.SetBinding(Label.TextProperty, "TotalComments");
            totalCommentsLabel.FontSize = Resource<double>("fontBoxes");
            totalCommentsLabel.TextColor = Color.White;
            totalCommentsLabel.VerticalOptions = LayoutOptions.Center;
            totalCommentsLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            totalCommentsLabel.FontAttributes = FontAttributes.Bold;
            commentsGrid.Children.Add(totalCommentsLabel);

            var expandImage = new Image
            {
                Source = "ic_Expand_Blue.png",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = 25,
                WidthRequest = 25
            };
            Grid.SetColumn(expandImage, 3);
            commentsGrid.Children.Add(expandImage);

            commentsFrame.Content = commentsGrid;
            footerGrid.Children.Add(commentsFrame);
            mainGrid.Children.Add(footerGrid);

            // Decline popup
            var declinePopup = new DXPopup
            {
                CornerRadius = new CornerRadius(25),
                VerticalAlignment = PopupVerticalAlignment.Stretch
            };
            declinePopup.SetBinding(DXPopup.IsOpenProperty, "PopToDeclinePO");

            var popupStack = new StackLayout
            {
                BackgroundColor = Color.WhiteSmoke,
                HeightRequest = 200,
                Padding = new Thickness(20),
                Orientation = StackOrientation.Vertical
            };
            CornerRadiusEffect.SetCornerRadius(popupStack, new CornerRadius(25));

            var popupHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            var popupTitle = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = AccentBlue
            };
            popupTitle.SetBinding(Label.TextProperty, "PopTitle");
            popupTitle.FontSize = Resource<double>("popupsTitles");
            popupTitle.Margin = new Thickness(13, 0, 0, 0);
            popupHeader.Children.Add(popupTitle);

            var closeImage = new Image
            {
                Source = "ic_close",
                WidthRequest = 25,
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.End
            };
            var closeTap = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            closeTap.SetBinding(TapGestureRecognizer.CommandProperty, "ClosePopDecline");
            closeImage.GestureRecognizers.Add(closeTap);
            popupHeader.Children.Add(closeImage);
            popupStack.Children.Add(popupHeader);

            var separatorGrid = new Grid();
            var separator = new Label
            {
                Background = new SolidColorBrush(AccentBlue),
                ScaleY = 0.1,
                Scale = 1,
                Margin = new Thickness(0, -17, 0, 0)
            };
            Grid.SetRow(separator, 1);
            separatorGrid.Children.Add(separator);
            popupStack.Children.Add(separatorGrid);

            var declineRemarksEdit = new MultilineEdit
            {
                BackgroundColor = Color.White,
                ErrorColor = Color.Red
            };
            declineRemarksEdit.SetBinding(EditBase.HasErrorProperty, "ErrorRemarksToDecline");
            declineRemarksEdit.SetBinding(EditBase.ErrorTextProperty, Translate("RemarksRequired"));
            declineRemarksEdit.BoxHeight = 70;
            declineRemarksEdit.SetBinding(TextEditBase.TextProperty, "RemarksDecline");
            declineRemarksEdit.SetBinding(EditBase.LabelTextProperty, Translate("Remarks"));
            declineRemarksEdit.TextFontSize = Resource<double>("dropDownItemFontSize");
            popupStack.Children.Add(declineRemarksEdit);

            var sendButton = new Button();
            sendButton.SetBinding(Button.TextProperty, Translate("Send"));
            sendButton.HorizontalOptions = LayoutOptions.Center;
            sendButton.VerticalOptions = LayoutOptions.EndAndExpand;
            if (Device.RuntimePlatform == Device.iOS)
                sendButton.WidthRequest = 120;
            sendButton.SetBinding(Button.CommandProperty, "SendButtonFromRemarksPop");
            popupStack.Children.Add(sendButton);

            declinePopup.Content = popupStack;
            mainGrid.Children.Add(declinePopup);

            Content = new ScrollView
            {
                Content = mainGrid
            };
        }
    }
}
