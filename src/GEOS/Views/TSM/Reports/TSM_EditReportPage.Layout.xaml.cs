/*
 * Builds the edit-report page's whole view tree in code instead of XAML, with every value reached
 * through binding paths on the page's BindingContext. InitializeComponent adds the toolbar items,
 * then a root stack holding an impersonation banner, a scrolling form and a save button. Translate
 * turns a key into a binding for localized text. The Services, Working Times and Parts sections
 * are each built the same way: small static helpers place an icon, title, count badge and arrow
 * into one shared four-column header grid. Each section is then wrapped with its item list in a
 * collapsed Expander.
 */
using DevExpress.XamarinForms.Editors;
using FFImageLoading.Forms;
using GEOS.Models;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.TSM.Reports
{
    public partial class TSM_EditReportPage : ContentPage
    {
        /// <summary>
        /// Shared by the impersonation banner and the order field's focused border and label.
        /// </summary>
        private static readonly Color AccentBlue = Color.FromRgb(0, 80, 159);

        /// <summary>
        /// Held in a field, unlike every other control built here, which stays a local.
        /// </summary>
        private TextEdit orderText;

        /// <summary>
        /// Bindings use plain path strings, so a misspelled path shows nothing rather than failing
        /// at build time.
        /// </summary>
        private void InitializeComponent()
        {
            this.SetBinding(TitleProperty, "Title");

            var backButtonBehavior = new BackButtonBehavior();
            if (Device.RuntimePlatform == Device.iOS)
                backButtonBehavior.IconOverride = "ic_arrow_back_ios";
            backButtonBehavior.SetBinding(BackButtonBehavior.CommandProperty, "BackButtonPressed");
            Shell.SetBackButtonBehavior(this, backButtonBehavior);

            var sendItem = new ToolbarItem();
            sendItem.SetBinding(MenuItem.IconImageSourceProperty, "SendIconImage");
            sendItem.SetBinding(MenuItem.CommandProperty, "SendReport");
            ToolbarItems.Add(sendItem);

            // Status change: the actions of the report's workflow from its status.
            var statusItem = new ToolbarItem { IconImageSource = "ic_plus_white" };
            statusItem.SetBinding(MenuItem.CommandProperty, "PlusBtnAction");
            ToolbarItems.Add(statusItem);

            var validateItem = new ToolbarItem { Order = ToolbarItemOrder.Secondary };
            validateItem.SetBinding(MenuItem.TextProperty, Translate("Validate"));
            validateItem.SetBinding(MenuItem.CommandProperty, "ValidateCommand");
            ToolbarItems.Add(validateItem);

            var openPdfItem = new ToolbarItem { Order = ToolbarItemOrder.Secondary };
            openPdfItem.SetBinding(MenuItem.TextProperty, Translate("OpenPDF"));
            openPdfItem.SetBinding(MenuItem.CommandProperty, "OpenPDF");
            ToolbarItems.Add(openPdfItem);

            var deleteItem = new ToolbarItem { Order = ToolbarItemOrder.Secondary };
            deleteItem.SetBinding(MenuItem.TextProperty, Translate("Delete"));
            deleteItem.SetBinding(MenuItem.CommandProperty, "DeleteButton");
            ToolbarItems.Add(deleteItem);

            var rootLayout = new StackLayout();
            rootLayout.SetBinding(IsVisibleProperty, "IsVisible");

            // Impersonation banner
            var impersonateLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(-15)
            };
            impersonateLayout.Children.Add(new Label
            {
                TextColor = Color.White,
                Text = "Impersonate:",
                FontSize = 14,
                FontAttributes = FontAttributes.Bold
            });
            var impersonateUserLabel = new Label { TextColor = Color.White, FontSize = 14 };
            impersonateUserLabel.SetBinding(Label.TextProperty, "ImpersonateUser");
            impersonateLayout.Children.Add(impersonateUserLabel);

            var impersonateFrame = new Frame
            {
                BackgroundColor = AccentBlue,
                HeightRequest = -10,
                Margin = new Thickness(-1.5, 0, -1.5, 0),
                Content = impersonateLayout
            };
            impersonateFrame.SetBinding(IsVisibleProperty, "IsImpersonate");
            rootLayout.Children.Add(impersonateFrame);

            var formLayout = new StackLayout { Padding = new Thickness(15, 15, 15, 10) };

            // Status
            var statusGrid = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = 25 } },
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } }
            };
            var statusBox = new BoxView { CornerRadius = 5 };
            statusBox.SetBinding(BackgroundColorProperty, "StatusHexColor");
            statusGrid.Children.Add(statusBox);
            var statusLabel = new Label
            {
                FontSize = (double)Application.Current.Resources["dropDownItemFontSize"],
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.NoWrap
            };
            statusLabel.SetBinding(Label.TextProperty, "StatusText");
            statusLabel.SetBinding(Label.TextColorProperty, new Binding("StatusHexColor",
                converter: (IValueConverter)Application.Current.Resources["ColorContrastConverter"]));
            statusGrid.Children.Add(statusLabel);
            formLayout.Children.Add(statusGrid);

            // Order
            orderText = new TextEdit
            {
                IsReadOnly = true,
                FocusedBorderColor = AccentBlue,
                FocusedLabelColor = AccentBlue,
                FocusedBorderThickness = 1.5
            };
            orderText.SetBinding(EditBase.LabelTextProperty, Translate("Order"));
            orderText.SetBinding(TextEditBase.TextProperty, "OrderText");
            formLayout.Children.Add(orderText);

            // Requester
            var requesterEdit = new ComboBoxEdit { ApplyItemTemplateToSelectedItem = true };
            requesterEdit.SetBinding(EditBase.LabelTextProperty, Translate("Requester"));
            requesterEdit.SetBinding(ComboBoxEdit.SelectedItemProperty, "SelectedRequester");
            requesterEdit.SetBinding(ItemsEditBase.ItemsSourceProperty, "RequestersList");
            requesterEdit.ItemTemplate = FirstEnumeratedItemTemplate;
            formLayout.Children.Add(requesterEdit);

            // Contact
            var contactEdit = new ComboBoxEdit { ApplyItemTemplateToSelectedItem = true };
            contactEdit.SetBinding(EditBase.LabelTextProperty, Translate("Contact"));
            contactEdit.SetBinding(ItemsEditBase.ItemsSourceProperty, "ContactsList");
            contactEdit.SetBinding(ComboBoxEdit.SelectedItemProperty, "SelectedContact");
            contactEdit.ItemTemplate = SecondEnumeratedItemTemplate;
            formLayout.Children.Add(contactEdit);

            // Services
            var servicesHeader = CreateSectionHeader();
            servicesHeader.Children.Add(CreateSectionIcon("ic_services.png"));
            servicesHeader.Children.Add(CreateSectionTitle("ListOfServices"));
            servicesHeader.Children.Add(CreateCountBadge("ServicesCount"));
            servicesHeader.Children.Add(CreateExpandArrow());
            formLayout.Children.Add(CreateSectionFrame(servicesHeader,
                CreateSectionContent("ServicesList", LoadDataTemplate())));

            // Working times
            var workTimesHeader = CreateSectionHeader();
            workTimesHeader.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            workTimesHeader.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var workTimesIcon = CreateSectionIcon("ic_workTimes.png");
            Grid.SetRowSpan(workTimesIcon, 2);
            workTimesHeader.Children.Add(workTimesIcon);
            workTimesHeader.Children.Add(CreateSectionTitle("ListOfWorkingTimes"));
            var workTimesBadge = CreateCountBadge("WorkLogsCount");
            Grid.SetRowSpan(workTimesBadge, 2);
            workTimesHeader.Children.Add(workTimesBadge);
            var workTimesArrow = CreateExpandArrow();
            Grid.SetRowSpan(workTimesArrow, 2);
            workTimesHeader.Children.Add(workTimesArrow);
            var totalTimeLabel = new Label
            {
                Margin = new Thickness(0, -5),
                FontSize = 12
            };
            totalTimeLabel.SetBinding(Label.TextProperty, "WorkLogsTotalTimeString");
            Grid.SetRow(totalTimeLabel, 1);
            Grid.SetColumn(totalTimeLabel, 1);
            workTimesHeader.Children.Add(totalTimeLabel);
            formLayout.Children.Add(CreateSectionFrame(workTimesHeader,
                CreateSectionContent("WorkLogsList", new DataTemplate(new WorkLogItemTemplate().LoadDataTemplate))));

            // Parts
            var partsHeader = CreateSectionHeader();
            partsHeader.Children.Add(CreateSectionIcon("ic_drawer_parts_blue.png"));
            partsHeader.Children.Add(CreateSectionTitle("ListOfParts"));
            partsHeader.Children.Add(CreateCountBadge("PartsCount"));
            partsHeader.Children.Add(CreateExpandArrow());
            formLayout.Children.Add(CreateSectionFrame(partsHeader,
                CreateSectionContent("PartsList", new DataTemplate(CreatePartItem))));

            // Remarks
            var remarksEdit = new MultilineEdit();
            remarksEdit.SetBinding(TextEditBase.TextProperty, "RemarksText");
            remarksEdit.SetBinding(EditBase.LabelTextProperty, Translate("Remarks"));
            formLayout.Children.Add(remarksEdit);

            rootLayout.Children.Add(new ScrollView { Content = formLayout });

            var saveButton = new Button
            {
                Margin = Device.RuntimePlatform == Device.Android ? new Thickness(0, 0, 0, 10) : default(Thickness),
                ImageSource = "ic_action_save2",
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            saveButton.SetBinding(Button.TextProperty, Translate("Save"));
            saveButton.SetBinding(Button.CommandProperty, "SaveButton");
            rootLayout.Children.Add(saveButton);

            Content = rootLayout;
        }

        private static BindingBase Translate(string key)
        {
            // The cast selects the typed ProvideValue so the result is a BindingBase rather than
            // object; null is passed because no XAML parser context exists in code.
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        /// <summary>
        /// Looked up in application resources on every access, so a missing "Primary" key throws at
        /// the first helper call.
        /// </summary>
        private static Color PrimaryColor => (Color)Application.Current.Resources["Primary"];

        private static Grid CreateSectionHeader()
        {
            // Column layout shared by every section header: icon in 30, title in star, count badge
            // in 28, arrow in 14. The icon needs no column setter because column 0 is the default.
            return new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 30 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 28 },
                    new ColumnDefinition { Width = 14 }
                }
            };
        }

        private static Image CreateSectionIcon(string source)
        {
            return new Image { Source = source, VerticalOptions = LayoutOptions.CenterAndExpand };
        }

        private static Label CreateSectionTitle(string key)
        {
            var title = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                TextColor = PrimaryColor,
                FontSize = (double)Application.Current.Resources["fontBoxes"]
            };
            title.SetBinding(Label.TextProperty, Translate(key));
            // Column 1 is the star column, so long titles take the remaining width.
            Grid.SetColumn(title, 1);
            return title;
        }

        private static Grid CreateCountBadge(string countPath)
        {
            // The 28 height matches the badge column width, and the inner BoxView radius of 14 is
            // half of it, which makes the badge round.
            var badge = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 28
            };
            Grid.SetColumn(badge, 2);
            badge.Children.Add(new BoxView
            {
                BackgroundColor = PrimaryColor,
                CornerRadius = 14,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            });
            var countLabel = new Label
            {
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold
            };
            // The path names a count property on the view model, such as "ServicesCount" or
            // "PartsCount".
            countLabel.SetBinding(Label.TextProperty, countPath);
            badge.Children.Add(countLabel);
            return badge;
        }

        private static Image CreateExpandArrow()
        {
            var arrow = new Image
            {
                Source = "ic_down_arrow_blue.png",
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // Column 3 is the 14-wide last column of the header grid.
            Grid.SetColumn(arrow, 3);
            return arrow;
        }

        private static StackLayout CreateSectionContent(string itemsPath, DataTemplate itemTemplate)
        {
            var content = new StackLayout { Padding = new Thickness(5, 10, 5, 0) };
            // A 1-high primary-colored line separates the header from the list once the section is
            // expanded.
            content.Children.Add(new BoxView { HeightRequest = 1, BackgroundColor = PrimaryColor });
            var itemsLayout = new StackLayout();
            // BindableLayout creates one item from itemTemplate for each element of the bound
            // collection.
            itemsLayout.SetBinding(BindableLayout.ItemsSourceProperty, itemsPath);
            BindableLayout.SetItemTemplate(itemsLayout, itemTemplate);
            content.Children.Add(itemsLayout);
            return content;
        }

        private static Frame CreateSectionFrame(View header, View content)
        {
            // Sections start collapsed, so their lists are hidden until the header is tapped.
            return new Frame
            {
                CornerRadius = 5f,
                BorderColor = PrimaryColor,
                HasShadow = false,
                Margin = new Thickness(0, 7.5, 0, 0),
                Padding = new Thickness(15),
                Content = new Expander
                {
                    IsExpanded = false,
                    Header = header,
                    Content = content
                }
            };
        }

        /// <summary>
        /// One row of the parts list: the article image, its reference over its description, and
        /// the quantity in a round badge.
        /// </summary>
        private static object CreatePartItem()
        {
            // Rows are reference, description and a 0.5-high separator; the image takes a fixed 75
            // and the badge sizes to its content.
            var grid = new Grid
            {
                Padding = new Thickness(0, 5),
                RowSpacing = 2.5,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 75 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 0.5 }
                }
            };

            var image = new CachedImage
            {
                LoadingPlaceholder = "empty.jpg",
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center
            };
            // TargetNullValue makes a part with no image show the same "empty.jpg" used while
            // loading.
            image.SetBinding(CachedImage.SourceProperty, new Binding("ImageSource") { TargetNullValue = "empty.jpg" });
            Grid.SetRowSpan(image, 3);
            grid.Children.Add(image);

            var referenceLabel = new Label
            {
                FontSize = (double)Application.Current.Resources["fontBoxes"],
                FontAttributes = FontAttributes.Bold
            };
            referenceLabel.SetBinding(Label.TextProperty, "Reference");
            Grid.SetColumn(referenceLabel, 1);
            grid.Children.Add(referenceLabel);

            var descriptionLabel = new Label { VerticalOptions = LayoutOptions.Center };
            descriptionLabel.SetBinding(Label.TextProperty, "DescriptionTranslated");
            Grid.SetColumn(descriptionLabel, 1);
            Grid.SetRow(descriptionLabel, 1);
            grid.Children.Add(descriptionLabel);

            var quantityBadge = new Grid
            {
                WidthRequest = 25,
                HeightRequest = 25,
                VerticalOptions = LayoutOptions.Center
            };
            // Radius 12.5 is half of the 25 by 25 badge, giving a circle.
            quantityBadge.Children.Add(new BoxView { BackgroundColor = PrimaryColor, CornerRadius = 12.5 });
            var quantityLabel = new Label
            {
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            quantityLabel.SetBinding(Label.TextProperty, "Quantity");
            quantityBadge.Children.Add(quantityLabel);
            Grid.SetColumn(quantityBadge, 2);
            // Spanning only the first two rows centers the badge beside the reference and
            // description, clear of the separator row.
            Grid.SetRowSpan(quantityBadge, 2);
            grid.Children.Add(quantityBadge);

            var separator = new BoxView { BackgroundColor = Color.LightGray };
            Grid.SetRow(separator, 2);
            // Spanning all three columns in the 0.5 row draws one thin line under each part.
            Grid.SetColumnSpan(separator, 3);
            grid.Children.Add(separator);

            return grid;
        }
    }
}
