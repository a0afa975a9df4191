/*
 * Builds the comments view in code as a bottom DrawerView: user and date filters sit in the
 * drawer, and the comment list or empty message and the entry row sit in the main content.
 * Controls bind by property name to the inherited BindingContext.
 */
using DevExpress.XamarinForms.Editors;
using DevExpress.XamarinForms.Navigation;
using GEOS.Models;
using GEOS.ViewModels.TSM.Services;
using System.ComponentModel;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.TSM.Services.DrawerViews
{
    public partial class View_Job_Comments : ContentView, INotifyPropertyChanged
    {
        private DrawerView drawer_changeLogFilter;

        public View_Job_Comments()
        {
            InitializeComponent();
        }

        private static BindingBase Translate(string key)
        {
            // Resolves the translate markup extension in code with a null service provider, so
            // each label gets a binding for its text key.
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private void InitializeComponent()
        {
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

            // Filter drawer content
            var clearLabel = new Label
            {
                TextColor = (Color)Application.Current.Resources["Secondary"],
                HorizontalOptions = LayoutOptions.End,
                FontSize = (double)Application.Current.Resources["fontBoxes"],
                Margin = new Thickness(0, 0, 0, -5)
            };
            clearLabel.SetBinding(Label.TextProperty, Translate("Clear"));
            TouchEffect.SetPressedOpacity(clearLabel, 0.2);
            var clearTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            clearTap.SetBinding(TapGestureRecognizer.CommandProperty, "RemoveAllFilters");
            clearLabel.GestureRecognizers.Add(clearTap);

            var userCombo = new ComboBoxEdit
            {
                ApplyItemTemplateToSelectedItem = true,
                ItemTemplate = CreateEnumeratedItemTemplate()
            };
            userCombo.SetBinding(ItemsEditBase.ItemsSourceProperty, "UsersList");
            userCombo.SetBinding(ComboBoxEdit.SelectedItemProperty, "SelectedUser");
            userCombo.SetBinding(EditBase.LabelTextProperty, Translate("User"));

            var fromDateEdit = new DateEdit();
            fromDateEdit.SetBinding(DateEdit.DisplayFormatProperty, "FormatDate");
            fromDateEdit.SetBinding(DateEdit.DateProperty, "FromDate");
            fromDateEdit.SetBinding(EditBase.HasErrorProperty, "HasErrorDates");
            fromDateEdit.SetBinding(EditBase.LabelTextProperty, Translate("FromDate"));
            fromDateEdit.SetBinding(DateEdit.MinDateProperty, "MinDate");
            fromDateEdit.SetBinding(DateEdit.MaxDateProperty, "MaxDate");

            var toDateEdit = new DateEdit();
            toDateEdit.SetBinding(DateEdit.DisplayFormatProperty, "FormatDate");
            toDateEdit.SetBinding(DateEdit.DateProperty, "ToDate");
            toDateEdit.SetBinding(EditBase.HasErrorProperty, "HasErrorDates");
            toDateEdit.SetBinding(EditBase.LabelTextProperty, Translate("ToDate"));
            toDateEdit.SetBinding(DateEdit.MinDateProperty, "MinDate");
            toDateEdit.SetBinding(DateEdit.MaxDateProperty, "MaxDate");

            var applyButton = new Button { Margin = new Thickness(0, 20, 0, 10) };
            applyButton.SetBinding(Button.TextProperty, Translate("ApplyFilter"));
            applyButton.SetBinding(Button.CommandProperty, "ApplyFilter");
            applyButton.Clicked += Close_FiltersDrawer;

            var filtersLayout = new StackLayout { Padding = new Thickness(15, 10, 15, 10) };
            filtersLayout.Children.Add(clearLabel);
            filtersLayout.Children.Add(userCombo);
            filtersLayout.Children.Add(fromDateEdit);
            filtersLayout.Children.Add(toDateEdit);
            filtersLayout.Children.Add(applyButton);

            // Comments list
            var filtersFlex = new FlexLayout
            {
                Direction = FlexDirection.Row,
                Wrap = FlexWrap.NoWrap,
                JustifyContent = FlexJustify.Start
            };
            filtersFlex.SetBinding(BindableLayout.ItemsSourceProperty, "FiltersList");
            BindableLayout.SetItemTemplate(filtersFlex, CreateFilterBallonTemplate());

            var filtersScroll = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                Margin = new Thickness(0, 0, 0, 5),
                Content = filtersFlex
            };

            var commentsCollection = new CollectionView { ItemTemplate = new DataTemplate(new CommentItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate) };
            commentsCollection.SetBinding(ItemsView.ItemsSourceProperty, "CommentsToDisplay");

            var commentsLayout = new StackLayout { Padding = new Thickness(10, 10, 10, 0) };
            commentsLayout.SetBinding(VisualElement.IsVisibleProperty, "HaveComments");
            commentsLayout.Children.Add(filtersScroll);
            commentsLayout.Children.Add(commentsCollection);

            var noCommentsLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            noCommentsLabel.SetBinding(VisualElement.IsVisibleProperty, "DontHaveComments");
            noCommentsLabel.SetBinding(Label.TextProperty, Translate("NoCommentsToShow"));

            // Edit mode header
            var editingBackground = new BoxView
            {
                HeightRequest = 20,
                Color = (Color)Application.Current.Resources["Secondary"],
                CornerRadius = new CornerRadius(7.5, 7.5, 3, 3)
            };
            Grid.SetColumnSpan(editingBackground, 2);

            var editingLabel = new Label
            {
                TextColor = Color.White,
                FontSize = 14,
                Padding = new Thickness(5, 2.5),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            editingLabel.SetBinding(Label.TextProperty, Translate("Editing"));

            var closeEditImage = new Image
            {
                Source = ImageSource.FromFile("ic_closeWhite.png"),
                BackgroundColor = Color.Transparent,
                WidthRequest = 14,
                HeightRequest = 14,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 0)
            };
            Grid.SetColumn(closeEditImage, 1);
            TouchEffect.SetPressedOpacity(closeEditImage, 0.2);
            var closeEditTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            closeEditTap.SetBinding(TapGestureRecognizer.CommandProperty, "CloseEditMode");
            closeEditImage.GestureRecognizers.Add(closeEditTap);

            var editModeGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                Margin = new Thickness(12.5, 0, 12.5, -7.5)
            };
            editModeGrid.SetBinding(VisualElement.IsVisibleProperty, "EditMode");
            editModeGrid.Children.Add(editingBackground);
            editModeGrid.Children.Add(editingLabel);
            editModeGrid.Children.Add(closeEditImage);

            // Comment entry
            var commentEdit = new TextEdit
            {
                FocusedBorderColor = (Color)Application.Current.Resources["Secondary"],
                CornerRadius = new CornerRadius(18),
                HeightRequest = 40,
                BoxHeight = 40,
                ClearIconVisibility = IconVisibility.Never,
                VerticalOptions = LayoutOptions.Center
            };
            commentEdit.SetBinding(TextEditBase.TextProperty, "CommentText");
            commentEdit.SetBinding(EditBase.PlaceholderTextProperty, Translate("WriteYourCommentHere"));
            Grid.SetRow(commentEdit, 1);

            var sendButton = new ImageButton
            {
                Source = ImageSource.FromFile("ic_sendBlue.png"),
                WidthRequest = 35,
                VerticalOptions = LayoutOptions.Center
            };
            sendButton.SetBinding(ImageButton.CommandProperty, "SendButtonClicked");
            Grid.SetColumn(sendButton, 1);
            Grid.SetRow(sendButton, 1);

            var commentGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 45 }
                },
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(5, 5, 5, 7.5)
            };
            commentGrid.Children.Add(editModeGrid);
            commentGrid.Children.Add(commentEdit);
            commentGrid.Children.Add(sendButton);

            var mainLayout = new StackLayout();
            mainLayout.Children.Add(commentsLayout);
            mainLayout.Children.Add(noCommentsLabel);
            mainLayout.Children.Add(commentGrid);

            drawer_changeLogFilter = new DrawerView
            {
                Margin = new Thickness(-9.5, -5.5),
                DrawerPosition = Position.Bottom,
                DrawerBehavior = DrawerBehavior.SlideOnTop,
                ScrimColor = Color.FromRgba(0, 0, 0, 128),
                IsDrawerShadowVisible = true,
                DrawerShadowHeight = 3,
                DrawerShadowRadius = 10,
                IsDrawerOpened = false,
                DrawerContent = filtersLayout,
                MainContent = mainLayout
            };

            Content = drawer_changeLogFilter;
        }
    }
}
