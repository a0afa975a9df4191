/*
 * Builds the send-report page in code instead of XAML. The page has an impersonation banner, a
 * list of attendees, technician and customer signature previews, language chips, a send button and
 * a signature popup. Every control binds by property path to the page's binding context, which
 * supplies the data and commands. Texts come from translation bindings and styling from
 * application resources. The popup holds one shared signature pad, and its save button raises
 * Button_Clicked.
 */
using DevExpress.XamarinForms.Editors;
using DevExpress.XamarinForms.Popup;
using GEOS.Models;
using GEOS.Resources;
using GEOS.ViewModels.TSM.Reports;
using SignaturePad.Forms;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.TSM.Reports
{
    public partial class TSM_SendReportPage : ContentPage
    {
        /// <summary>
        /// Kept as a field so code outside InitializeComponent can reach the popup's pad.
        /// </summary>
        private SignaturePadView signature;

        private void InitializeComponent()
        {
            var primaryBlue = Color.FromHex("#00509F");

            SetBinding(Page.TitleProperty, Translate("SendReport"));
            Shell.SetBackButtonBehavior(this, new BackButtonBehavior
            {
                IconOverride = ByPlatform<ImageSource>("ic_arrow_back_ios", null)
            });

            var mainLayout = new StackLayout();
            mainLayout.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");

            var impersonateUserLabel = new Label { TextColor = Color.White, FontSize = 14 };
            impersonateUserLabel.SetBinding(Label.TextProperty, "ImpersonateUser");

            var impersonateFrame = new Frame
            {
                BackgroundColor = primaryBlue,
                HeightRequest = -10,
                Margin = new Thickness(-1.5, 0, -1.5, 0),
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(-15),
                    Children =
                    {
                        new Label { TextColor = Color.White, Text = "Impersonate:", FontSize = 14, FontAttributes = FontAttributes.Bold },
                        impersonateUserLabel
                    }
                }
            };
            impersonateFrame.SetBinding(VisualElement.IsVisibleProperty, "IsImpersonate");
            mainLayout.Children.Add(impersonateFrame);

            var contentLayout = new StackLayout { Padding = new Thickness(20) };
            var scroll = new ScrollView { Content = contentLayout };

            contentLayout.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { SectionLabel("SendTo"), AddButton("ShowContacts") }
            });

            var attendeesLayout = new StackLayout();
            attendeesLayout.SetBinding(BindableLayout.ItemsSourceProperty, "AttendeesToSend");
            var attendeeTemplate = new DataTemplate(LoadDataTemplate);
            BindableLayout.SetItemTemplate(attendeesLayout, attendeeTemplate);
            contentLayout.Children.Add(attendeesLayout);

            contentLayout.Children.Add(Separator(0.75));

            contentLayout.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 5, 0, 0),
                Children = { SectionLabel("SignatureOfTechnician"), AddButton("OpenPopTechSignature") }
            });
            contentLayout.Children.Add(SignaturePreview("ShowTechSign", "TechSignImage", "1"));

            contentLayout.Children.Add(Separator(1));

            contentLayout.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 5, 0, 0),
                Children = { SectionLabel("SignatureOfCustomer"), AddButton("OpenPopCustomerSignature") }
            });
            contentLayout.Children.Add(SignaturePreview("ShowCustomerSign", "CustomerSignImage", "2"));

            contentLayout.Children.Add(Separator(1));

            var selectLanguageLabel = new Label { TextColor = primaryBlue, FontSize = Resource<double>("fontBoxes") };
            selectLanguageLabel.SetBinding(Label.TextProperty, Translate("SelectLanguage"));

            var whyLanguageLabel = new Label
            {
                TextColor = Resource<Color>("TextBoxsColor"),
                FontSize = Resource<double>("dropDownItemFontSize"),
                Margin = new Thickness(0, -5, 0, 0)
            };
            whyLanguageLabel.SetBinding(Label.TextProperty, Translate("WhyLanguage"));

            var languageChips = new ChoiceChipGroup
            {
                DisplayMember = "Name",
                IsMultiline = true,
                ChipTextColor = primaryBlue,
                ChipBorderColor = primaryBlue,
                BackgroundColor = Color.Transparent,
                ChipSelectedTextColor = Color.White,
                ChipSelectedBackgroundColor = primaryBlue,
                ChipFontSize = Resource<double>("fontBoxes")
            };
            languageChips.SetValue(ChipGroup.ChipBorderThicknessProperty, 1d);
            languageChips.SetBinding(ChipGroup.ItemsSourceProperty, "SupportedLanguages");
            languageChips.SetBinding(ChoiceChipGroup.SelectedItemProperty, "SelectedLanguage");

            contentLayout.Children.Add(new StackLayout
            {
                Children = { selectLanguageLabel, whyLanguageLabel, languageChips }
            });

            mainLayout.Children.Add(scroll);

            var sendButton = new Button
            {
                Margin = ByPlatform(default(Thickness), new Thickness(0, 0, 0, 10)),
                ImageSource = "ic_action_send",
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            sendButton.SetBinding(Button.TextProperty, Translate("Send"));
            sendButton.SetBinding(Button.CommandProperty, "SendReportButton");
            mainLayout.Children.Add(sendButton);

            var popupTitle = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = primaryBlue,
                FontSize = Resource<double>("popupsTitles"),
                Margin = new Thickness(13, 0, 0, 0)
            };
            popupTitle.SetBinding(Label.TextProperty, Translate("Signature"));

            var closePopup = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            closePopup.SetBinding(TapGestureRecognizer.CommandProperty, "ClosePopSignature");
            var closeImage = new Image
            {
                Source = "ic_close",
                WidthRequest = 25,
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.End
            };
            closeImage.GestureRecognizers.Add(closePopup);

            var underline = new Label
            {
                Background = new SolidColorBrush(primaryBlue),
                ScaleY = 0.1,
                Scale = 0.9,
                Margin = new Thickness(-20, -17, -20, 0)
            };
            Grid.SetRow(underline, 1);

            signature = new SignaturePadView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                StrokeColor = Resource<Color>("TextBoxsColor"),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HeightRequest = 245,
                MinimumHeightRequest = 255
            };
            Grid.SetRow(signature, 0);
            signature.SetBinding(SignaturePadView.CaptionTextProperty, Translate("WriteSignature"));
            signature.SetBinding(SignaturePadView.ClearTextProperty, Translate("Clear"));

            var saveButton = new Button
            {
                HeightRequest = 50,
                Margin = new Thickness(0, 0, 0, -10),
                HorizontalOptions = LayoutOptions.Center,
                ImageSource = "ic_action_save2"
            };
            Grid.SetRow(saveButton, 1);
            saveButton.SetBinding(Button.TextProperty, Translate("Save"));
            saveButton.Clicked += Button_Clicked;

            var signatureGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                },
                RowSpacing = 10,
                Children = { signature, saveButton }
            };

            var popupLayout = new StackLayout
            {
                BackgroundColor = Color.WhiteSmoke,
                HeightRequest = 355,
                Padding = new Thickness(20),
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { popupTitle, closeImage }
                    },
                    new Grid { Children = { underline } },
                    signatureGrid
                }
            };
            popupLayout.SetValue(CornerRadiusEffect.CornerRadiusProperty, new CornerRadius(25));

            var signaturePopup = new DXPopup
            {
                VerticalAlignment = PopupVerticalAlignment.Stretch,
                Content = popupLayout
            };
            signaturePopup.SetValue(DXPopup.CornerRadiusProperty, new CornerRadius(25));
            signaturePopup.SetBinding(DXPopup.IsOpenProperty, "PopSignature");
            mainLayout.Children.Add(signaturePopup);

            Content = mainLayout;
        }

        /// <summary>
        /// Returns a binding to the localized text for key, so labels follow the translation source
        /// instead of fixed strings.
        /// </summary>
        private static BindingBase Translate(string key)
        {
            return new TranslateExtension { Text = key }.ProvideValue(null);
        }

        /// <summary>
        /// The resource must exist and be stored as exactly T; otherwise the lookup or the cast
        /// throws.
        /// </summary>
        private static T Resource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// Any platform other than iOS or Android gets default(T). For example, AddButton's corner
        /// radius is 15 on iOS, 50 on Android and 0 elsewhere.
        /// </summary>
        private static T ByPlatform<T>(T iOS, T android)
        {
            if (Device.RuntimePlatform == Device.iOS)
                return iOS;
            if (Device.RuntimePlatform == Device.Android)
                return android;
            return default(T);
        }

        private static Label SectionLabel(string key)
        {
            var label = new Label
            {
                TextColor = Resource<Color>("Primary"),
                FontSize = Resource<double>("fontBoxes"),
                VerticalTextAlignment = TextAlignment.Center
            };
            label.SetBinding(Label.TextProperty, Translate(key));
            return label;
        }

        private static Button AddButton(string commandPath)
        {
            var button = new Button
            {
                CornerRadius = ByPlatform(15, 50),
                WidthRequest = 30,
                HeightRequest = 30,
                ImageSource = "ic_add",
                Padding = new Thickness(5)
            };
            button.SetBinding(Button.CommandProperty, commandPath);
            return button;
        }

        private static BoxView Separator(double height)
        {
            return new BoxView
            {
                HeightRequest = height,
                Margin = new Thickness(0, 10),
                BackgroundColor = Resource<Color>("Primary")
            };
        }

        /// <summary>
        /// Both signature rows share the RemoveSignature command. The parameter ("1" technician,
        /// "2" customer) tells them apart, and visiblePath hides the whole row.
        /// </summary>
        private static StackLayout SignaturePreview(string visiblePath, string imagePath, string removeParameter)
        {
            var image = new Image
            {
                Margin = new Thickness(0, 10, -15, 0),
                HeightRequest = 80,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            image.SetBinding(Image.SourceProperty, imagePath);

            var remove = new TapGestureRecognizer { NumberOfTapsRequired = 1, CommandParameter = removeParameter };
            remove.SetBinding(TapGestureRecognizer.CommandProperty, "RemoveSignature");

            var removeImage = new Image
            {
                Source = "ic_shortcut_close",
                WidthRequest = 25,
                HeightRequest = 25,
                Margin = new Thickness(0, 0, 15, 0)
            };
            removeImage.GestureRecognizers.Add(remove);

            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { image, removeImage }
            };
            layout.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
            return layout;
        }
    }
}
