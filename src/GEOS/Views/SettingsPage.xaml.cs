/*
 * Builds the settings screen in code: an impersonation banner, then rows for language, currency,
 * items per page, biometrics, impersonation and notifications, then a Save button. Each row binds
 * by property name to the page's binding context. Small helpers turn keys into translation
 * bindings, read application resources, parse grid sizes and choose margins per platform.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.ViewModels;
using GEOS.Models;
using System.Diagnostics.CodeAnalysis;
using DevExpress.XamarinForms.Editors;
using Xamarin.CommunityToolkit.Extensions;

namespace GEOS.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        private Grid language;
        private Grid currency;
        private Grid counter;
        private Grid biometricsAuth;
        private StackLayout impersonate;
        private Grid notifications;

        private void InitializeComponent()
        {
            var rootLayout = new StackLayout();

            SetBinding(TitleProperty, Translate("Settings"));

            // Impersonation banner
            var impersonateInfo = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(-15d)
            };
            impersonateInfo.Children.Add(new Label
            {
                TextColor = Color.White,
                Text = "Impersonate:",
                FontSize = 14d,
                FontAttributes = FontAttributes.Bold
            });
            var impersonateUserLabel = new Label { TextColor = Color.White, FontSize = 14d };
            impersonateUserLabel.SetBinding(Label.TextProperty, "ImpersonateUser");
            impersonateInfo.Children.Add(impersonateUserLabel);

            var impersonateBanner = new Frame
            {
                BackgroundColor = new Color(0d, 0.3137255012989044, 0.6235294342041016, 1d),
                HeightRequest = -10d,
                Margin = new Thickness(-1.5, 0d, -1.5, -10d)
            };
            impersonateBanner.SetBinding(IsVisibleProperty, "IsImpersonate");
            impersonateBanner.Content = impersonateInfo;
            rootLayout.Children.Add(impersonateBanner);

            var settingsLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(15d)
            };
            settingsLayout.SetBinding(IsVisibleProperty, "Visible");

            // Language
            language = new Grid { ColumnDefinitions = Columns("auto,*") };
            language.Children.Add(new Image
            {
                Source = "ic_language.png",
                WidthRequest = 25d,
                HeightRequest = 40d,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0d, 5d, 0d, 0d)
            });
            var languageCombo = new ComboBoxEdit
            {
                ApplyItemTemplateToSelectedItem = true,
                DisplayMember = "Name"
            };
            languageCombo.SetBinding(ItemsEditBase.ItemsSourceProperty, "SupportedLanguages");
            Grid.SetColumn(languageCombo, 1);
            languageCombo.SetBinding(EditBase.LabelTextProperty, Translate("Language"));
            languageCombo.SetBinding(ComboBoxEdit.SelectedItemProperty, "SelectedLanguage");
            var languageTemplateLoader = new LanguageItemTemplate();
            var languageTemplate = new DataTemplate(languageTemplateLoader.LoadDataTemplate);
            languageTemplateLoader.parentValues = new object[] { languageTemplate, languageCombo, language, settingsLayout, rootLayout, this };
            languageTemplateLoader.root = this;
            languageCombo.ItemTemplate = languageTemplate;
            language.Children.Add(languageCombo);
            settingsLayout.Children.Add(language);

            // Currency
            currency = new Grid { ColumnDefinitions = Columns("auto,*") };
            currency.Children.Add(new Image
            {
                Source = "ic_currency.png",
                WidthRequest = 25d,
                HeightRequest = 40d,
                Margin = new Thickness(0d, 5d, 0d, 0d),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            });
            var currencyCombo = new ComboBoxEdit();
            currencyCombo.SetBinding(ItemsEditBase.ItemsSourceProperty, "CurrencysList");
            Grid.SetColumn(currencyCombo, 1);
            currencyCombo.SetBinding(EditBase.LabelTextProperty, Translate("Currency"));
            currencyCombo.SetBinding(ComboBoxEdit.SelectedItemProperty, "CurrencySelected");
            currencyCombo.DisplayMember = "Code";
            currencyCombo.IsFilterEnabled = true;
            currencyCombo.FilterMode = FilterMode.Contains;
            var currencySelectedTemplateLoader = new CurrencySelectedItemTemplate();
            var currencySelectedTemplate = new DataTemplate(currencySelectedTemplateLoader.LoadDataTemplate);
            currencySelectedTemplateLoader.parentValues = new object[] { currencySelectedTemplate, currencyCombo, currency, settingsLayout, rootLayout, this };
            currencySelectedTemplateLoader.root = this;
            currencyCombo.SelectedItemTemplate = currencySelectedTemplate;
            var currencyTemplateLoader = new CurrencyItemTemplate();
            var currencyTemplate = new DataTemplate(currencyTemplateLoader.LoadDataTemplate);
            currencyTemplateLoader.parentValues = new object[] { currencyTemplate, currencyCombo, currency, settingsLayout, rootLayout, this };
            currencyTemplateLoader.root = this;
            currencyCombo.ItemTemplate = currencyTemplate;
            currency.Children.Add(currencyCombo);
            settingsLayout.Children.Add(currency);

            // Items per page
            counter = new Grid
            {
                ColumnDefinitions = Columns("auto,*"),
                RowDefinitions = Rows("auto, *")
            };
            counter.Children.Add(new Image
            {
                Source = "ic_counterBlue.png",
                WidthRequest = 25d,
                HeightRequest = 40d,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0d, 5d, 0d, 0d)
            });
            var counterEdit = new NumericEdit();
            counterEdit.SetBinding(EditBase.LabelTextProperty, Translate("CounterByPage"));
            counterEdit.SetBinding(NumericEdit.ValueProperty, "CounterItemsInPages");
            counterEdit.DisplayFormat = "N0";
            Grid.SetColumn(counterEdit, 1);
            counterEdit.TextHorizontalAlignment = TextAlignment.Start;
            counterEdit.UpDownIconAlignment = UpDownIconAlignment.End;
            counterEdit.IsUpDownIconVisible = true;
            counterEdit.UpIconColor = (Color)StaticResource("Primary");
            counterEdit.DownIconColor = (Color)StaticResource("Primary");
            counter.Children.Add(counterEdit);
            var counterExplanation = new Label();
            counterExplanation.SetBinding(Label.TextProperty, Translate("CounterExplanation_Settings"));
            counterExplanation.Margin = new Thickness(0d, -5d, 0d, 0d);
            Grid.SetRow(counterExplanation, 1);
            Grid.SetColumn(counterExplanation, 1);
            counterExplanation.FontSize = (double)StaticResource("dropDownItemFontSize");
            counterExplanation.HorizontalOptions = LayoutOptions.Start;
            counterExplanation.TextColor = (Color)StaticResource("Secondary");
            counter.Children.Add(counterExplanation);
            settingsLayout.Children.Add(counter);

            // Biometric authentication
            biometricsAuth = new Grid { ColumnDefinitions = Columns("auto,*, auto") };
            biometricsAuth.Margin = OnPlatformMargin(new Thickness(0d, 10d, 0d, 0d), new Thickness(0d, 5d, 0d, 0d));
            biometricsAuth.Children.Add(new Image
            {
                Source = "ic_fingerprint.png",
                WidthRequest = 27.5,
                HeightRequest = 40d,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            });
            var biometricsLabel = new Label();
            biometricsLabel.SetBinding(Label.TextProperty, Translate("BiometricsAuthentication"));
            biometricsLabel.FontSize = 19d;
            biometricsLabel.VerticalTextAlignment = TextAlignment.Center;
            biometricsLabel.TextColor = (Color)StaticResource("Primary");
            Grid.SetColumn(biometricsLabel, 1);
            biometricsAuth.Children.Add(biometricsLabel);
            var biometricsSwitch = new Switch();
            Grid.SetColumn(biometricsSwitch, 2);
            biometricsSwitch.SetBinding(Switch.IsToggledProperty, "BiometricAuthSwitch");
            biometricsAuth.Children.Add(biometricsSwitch);
            settingsLayout.Children.Add(biometricsAuth);

            // Impersonation
            impersonate = new StackLayout { Orientation = StackOrientation.Horizontal };
            impersonate.Margin = OnPlatformMargin(new Thickness(0d, 5d, 0d, 0d), new Thickness(0d));
            impersonate.SetBinding(IsVisibleProperty, "ImpersonatePermission");
            impersonate.Children.Add(new Image
            {
                Source = "ic_impersonate.png",
                WidthRequest = 25d,
                HeightRequest = 40d,
                HorizontalOptions = LayoutOptions.Start
            });
            var impersonateLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            impersonateLabel.SetBinding(Label.TextProperty, Translate("ImpersonateMode"));
            impersonateLabel.FontSize = 19d;
            impersonateLabel.TextColor = (Color)StaticResource("Primary");
            impersonate.Children.Add(impersonateLabel);
            var impersonateSwitch = new Switch { HorizontalOptions = LayoutOptions.End };
            impersonateSwitch.SetBinding(Switch.IsToggledProperty, "SwitchImpersonate");
            impersonate.Children.Add(impersonateSwitch);
            settingsLayout.Children.Add(impersonate);

            // Notifications
            notifications = new Grid
            {
                RowDefinitions = Rows("auto, auto"),
                ColumnDefinitions = Columns("auto,*, auto")
            };
            notifications.Margin = OnPlatformMargin(new Thickness(0d, 10d, 0d, 0d), new Thickness(0d, 5d, 0d, 0d));
            notifications.SetBinding(IsVisibleProperty, "ImpersonatePermission");
            notifications.Children.Add(new Image
            {
                Source = "ic_notification.png",
                WidthRequest = 27.5,
                HeightRequest = 40d,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            });
            var notificationLabel = new Label
            {
                Text = "Notification Permission",
                FontSize = 19d,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = (Color)StaticResource("Primary")
            };
            Grid.SetColumn(notificationLabel, 1);
            notifications.Children.Add(notificationLabel);
            var notificationSwitch = new Switch();
            Grid.SetColumn(notificationSwitch, 2);
            notificationSwitch.SetBinding(Switch.IsToggledProperty, "NotificationPermissionSwitch");
            notifications.Children.Add(notificationSwitch);
            var topicEdit = new TextEdit();
            Grid.SetRow(topicEdit, 1);
            Grid.SetColumnSpan(topicEdit, 3);
            topicEdit.SetBinding(TextEditBase.TextProperty, "TopicNotification");
            topicEdit.LabelText = "Topic Subscription";
            notifications.Children.Add(topicEdit);
            settingsLayout.Children.Add(notifications);

            rootLayout.Children.Add(settingsLayout);

            // Save
            var buttonLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 50d,
                Padding = new Thickness(10d),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            buttonLayout.SetBinding(IsVisibleProperty, "Visible");
            var saveButton = new Button();
            saveButton.SetBinding(Button.TextProperty, Translate("Save"));
            saveButton.ImageSource = "ic_action_save2";
            saveButton.SetBinding(Button.CommandProperty, "SaveButton");
            buttonLayout.Children.Add(saveButton);
            rootLayout.Children.Add(buttonLayout);

            Content = rootLayout;
        }

        private static BindingBase Translate(string key)
        {
            return new TranslateExtension { Text = key }.ProvideValue(null);
        }

        private static object StaticResource(string key)
        {
            return Application.Current.Resources[key];
        }

        private static ColumnDefinitionCollection Columns(string definitions)
        {
            // The string uses XAML grid syntax, so "auto,*" yields two columns: the first sized to
            // its content, the second taking the remaining width.
            return (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString(definitions);
        }

        private static RowDefinitionCollection Rows(string definitions)
        {
            return (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString(definitions);
        }

        private static Thickness OnPlatformMargin(Thickness iOS, Thickness android)
        {
            // Any platform other than iOS or Android falls to the default case, which returns a
            // zero Thickness.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return iOS;
                case Device.Android:
                    return android;
                default:
                    return default(Thickness);
            }
        }
    }
}
