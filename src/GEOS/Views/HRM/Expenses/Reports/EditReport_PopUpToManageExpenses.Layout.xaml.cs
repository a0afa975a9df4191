/*
 * Builds a bottom-anchored popup in code, whose close icon, two tappable included/excluded tabs,
 * expense list and footer text bind to the binding context's properties and commands.
 */
using Xamarin.Forms;
using GEOS.ViewModels.HRM.Expenses.Reports;
using DevExpress.XamarinForms.CollectionView;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Extensions;

namespace GEOS.Views.HRM.Expenses.Reports
{
    public partial class EditReport_PopUpToManageExpenses : PopupPage
    {
        public EditReport_PopUpToManageExpenses() => InitializeComponent();

        private void InitializeComponent()
        {
            var titleColor = Color.FromHex("#00509F");

            CloseWhenBackgroundIsClicked = false;
            Animation = new ScaleAnimation
            {
                PositionIn = MoveAnimationOptions.Bottom,
                PositionOut = MoveAnimationOptions.Bottom,
                DurationIn = 500,
                DurationOut = 400,
                EasingIn = Easing.SinOut,
                EasingOut = Easing.SinIn,
                HasBackgroundAnimation = true
            };

            var titleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = titleColor,
                FontSize = (double)Application.Current.Resources["popupsTitles"],
                Margin = new Thickness(25, 0, 0, 0)
            };
            titleLabel.SetBinding(Label.TextProperty, new TranslateExtension { Text = "Expenses" }.ProvideValue(null));

            var closeTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            closeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ClosePopExpenses"));
            var closeImage = new Image
            {
                Source = "ic_close",
                WidthRequest = 25,
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.End
            };
            closeImage.GestureRecognizers.Add(closeTap);

            var headerLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            headerLayout.Children.Add(titleLabel);
            headerLayout.Children.Add(closeImage);

            var topSeparator = new BoxView
            {
                HeightRequest = 0.75,
                Background = (Color)Application.Current.Resources["Primary"],
                CornerRadius = 10
            };

            var includedLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            includedLabel.SetBinding(Label.TextProperty, new Binding("IncludedText"));
            includedLabel.SetBinding(Label.TextColorProperty, new Binding("TextIncColor"));
            includedLabel.SetBinding(Label.FontAttributesProperty, new Binding("IncFont"));
            Grid.SetRow(includedLabel, 0);

            var includedTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            includedTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("IncTapped"));
            var includedLayout = new StackLayout();
            Grid.SetColumn(includedLayout, 0);
            Grid.SetRowSpan(includedLayout, 2);
            includedLayout.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IncColor"));
            CornerRadiusEffect.SetCornerRadius(includedLayout, new CornerRadius(6));
            includedLayout.GestureRecognizers.Add(includedTap);
            includedLayout.Children.Add(includedLabel);

            var excludedLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            excludedLabel.SetBinding(Label.TextProperty, new Binding("ExcludedText"));
            excludedLabel.SetBinding(Label.TextColorProperty, new Binding("TextNotIncColor"));
            excludedLabel.SetBinding(Label.FontAttributesProperty, new Binding("NotIncFont"));
            Grid.SetRow(excludedLabel, 0);

            var excludedTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            excludedTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("NotIncTapped"));
            var excludedLayout = new StackLayout();
            Grid.SetColumn(excludedLayout, 1);
            Grid.SetRowSpan(excludedLayout, 2);
            excludedLayout.SetBinding(VisualElement.BackgroundColorProperty, new Binding("NotIncColor"));
            CornerRadiusEffect.SetCornerRadius(excludedLayout, new CornerRadius(6));
            excludedLayout.GestureRecognizers.Add(excludedTap);
            excludedLayout.Children.Add(excludedLabel);

            var switchGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = 25 }
                }
            };
            switchGrid.Children.Add(includedLayout);
            switchGrid.Children.Add(excludedLayout);

            var middleSeparator = new BoxView
            {
                HeightRequest = 0.75,
                Background = (Color)Application.Current.Resources["Primary"],
                CornerRadius = 10
            };

            var expensesView = new DXCollectionView
            {
                Margin = new Thickness(0, -4),
                ItemTemplate = new DataTemplate(LoadDataTemplate)
            };
            expensesView.SetBinding(DXCollectionView.ItemsSourceProperty, new Binding("ExpensesToDisplay"));

            var bottomSeparator = new BoxView
            {
                HeightRequest = 0.75,
                Background = (Color)Application.Current.Resources["Primary"],
                CornerRadius = 10
            };

            var bottomLabel = new Label
            {
                TextColor = titleColor,
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                Margin = new Thickness(0, -5, 0, 0)
            };
            bottomLabel.SetBinding(Label.TextProperty, new Binding("BottomText"));
            if (Device.RuntimePlatform == Device.Android)
                bottomLabel.HeightRequest = 17.5;
            else if (Device.RuntimePlatform == Device.iOS)
                bottomLabel.HeightRequest = 20;

            var bottomLayout = new StackLayout { VerticalOptions = LayoutOptions.EndAndExpand };
            bottomLayout.Children.Add(bottomSeparator);
            bottomLayout.Children.Add(bottomLabel);

            var contentLayout = new StackLayout { Padding = new Thickness(-7.5) };
            contentLayout.Children.Add(headerLayout);
            contentLayout.Children.Add(topSeparator);
            contentLayout.Children.Add(switchGrid);
            contentLayout.Children.Add(middleSeparator);
            contentLayout.Children.Add(expensesView);
            contentLayout.Children.Add(bottomLayout);

            popup = new Frame
            {
                StyleId = "popup",
                CornerRadius = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = contentLayout
            };

            var rootLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            rootLayout.Children.Add(popup);

            Content = rootLayout;
        }
    }
}
