/*
 * Builds the article catalogue page in code by wrapping a four-row grid in a left-side drawer of
 * category filters, with its values and commands bound by property name to the page's
 * BindingContext.
 */
using DevExpress.XamarinForms.Editors;
using DevExpress.XamarinForms.Navigation;
using DevExpress.XamarinForms.Navigation.Internal;
using GEOS.ViewModels.PCM.Articles;
using GEOS.ViewModels.PCM;
using GEOS.Models.PCM;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace GEOS.Views.PCM
{
    public partial class ArticlesCataloguePage : ContentPage
    {
        /// <summary>
        /// InitializeComponent creates this and makes it the page's Content, so it stays null until
        /// that method has run.
        /// </summary>
        private DrawerView drawer;

        /// <summary>
        /// Builds the page in code: a left drawer of category filters around a four-row grid of
        /// impersonation banner, category chip, reference search and article list.
        /// </summary>
        private void InitializeComponent()
        {
            drawer = new DrawerView();
            this.SetBinding(TitleProperty, ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = "ArticlesCatalogue" }).ProvideValue(null));
            drawer.DrawerPosition = Position.Left;
            drawer.DrawerBehavior = DrawerBehavior.TitleBarCompatible;
            drawer.ScrimColor = Color.FromRgba(0, 0, 0, 0.5019607843137255);
            drawer.IsDrawerShadowVisible = true;
            drawer.DrawerShadowHeight = 3;
            drawer.DrawerShadowRadius = 10;
            drawer.SetValue(DrawerView.DrawerWidthProperty, new TabItemLengthConverter().ConvertFromInvariantString("275"));
            drawer.IsDrawerOpened = false;

            // StackLayout for Filters
            // CollectionView for Categories.
            var cvCategories = new CollectionView
            {
                ItemTemplate = CreateCategoryTemplate()
            };
            cvCategories.SetBinding(ItemsView.ItemsSourceProperty, "CategoriesToDisplay");

            var layoutFilters = new StackLayout
            {
                Padding = new Thickness(10),
                Children =
                {
                    cvCategories,
                }
            };


            drawer.DrawerContent = layoutFilters;

            Grid gridPadre = new Grid();

            gridPadre.RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = new GridLength(1, GridUnitType.Star) } };

            #region Impersonate
            var lblImpersonateUser = new Label { TextColor = Color.White, FontSize = 14 };
            lblImpersonateUser.SetBinding(Label.TextProperty, "ImpersonateUser");

            var frameImpersonate = new Frame
            {
                BackgroundColor = Color.FromRgb(0, 80, 159),
                HeightRequest = -10,
                Margin = new Thickness(-1.5, 0, -1.5, -10),
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(-15),
                    Children =
                    {
                        new Label { Text = "Impersonate:", TextColor = Color.White, FontSize = 14, FontAttributes = FontAttributes.Bold},
                        lblImpersonateUser
                    }
                }
            };
            frameImpersonate.SetBinding(VisualElement.IsVisibleProperty, "IsImpersonate");
            gridPadre.Children.Add(frameImpersonate);
            #endregion

            #region Categories selected
            var bvCategory = new BoxView { BackgroundColor = (Color)Application.Current.Resources["Primary"], CornerRadius = 12 };
            Grid.SetColumnSpan(bvCategory, 2);

            var lblCategory = new Label { TextColor = Color.White, Margin = new Thickness(12.5, 0, 2.5, 0), HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
            lblCategory.SetBinding(Label.TextProperty, "SelectedCategory.ValueToDisplay");

            var tgrRemoveCategory = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            tgrRemoveCategory.SetBinding(TapGestureRecognizer.CommandProperty, "RemoveCategoryFilter");

            var imgRemoveCategory = new Image
            {
                Source = ImageSource.FromFile("ic_closeWhite.png"),
                BackgroundColor = Color.Transparent,
                WidthRequest = 14,
                HeightRequest = 14,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 0),
                GestureRecognizers =
                {
                    tgrRemoveCategory
                }
            };
            Grid.SetColumn(imgRemoveCategory, 1);
            imgRemoveCategory.SetValue(TouchEffect.PressedOpacityProperty, 0.2);

            var gridCategorySelected = new Grid
            {
                Padding = new Thickness(10, 0, 10, 0),
                Margin = new Thickness(0, 0, 0, 5),
                ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Auto } },
                RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = 28 } },
                Children =
                {
                    bvCategory,
                    lblCategory,
                    imgRemoveCategory
                }
            };
            Grid.SetRow(gridCategorySelected, 1);
            gridCategorySelected.SetBinding(VisualElement.IsVisibleProperty, "HaveCategorySelected");
            gridPadre.Children.Add(gridCategorySelected);
            #endregion

            #region Reference
            var txtReference = new TextEdit
            {
                EndIconColor = (Color)Application.Current.Resources["Primary"]
            };
            txtReference.SetBinding(EditBase.LabelTextProperty, ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = "Reference" }).ProvideValue(null));
            txtReference.SetBinding(TextEditBase.TextProperty, "Reference");
            txtReference.SetBinding(EditBase.HasErrorProperty, "Error_reference");
            txtReference.SetValue(EditBase.EndIconProperty, ImageSource.FromFile("ic_scanner.png"));
            txtReference.SetBinding(EditBase.EndIconCommandProperty, "ScannerButtonClick");

            var btnSearch = new Button
            {
                ImageSource = ImageSource.FromFile("ic_searchblue"),
                VerticalOptions = LayoutOptions.End,
                HeightRequest = 55
            };
            Grid.SetColumn(btnSearch, 1);
            btnSearch.SetBinding(Button.CommandProperty, "SearchButton");

            var bvReferenceLine = new BoxView
            {
                BackgroundColor = (Color)Application.Current.Resources["Primary"]
            };
            Grid.SetRow(bvReferenceLine, 1);
            Grid.SetColumnSpan(bvReferenceLine, 2);

            var gridReference = new Grid
            {
                RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = 1 } },
                ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = new GridLength(75, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) } },
                Padding = new Thickness(10, -10, 10, 10),
                RowSpacing = 10,
                Children =
                {
                    txtReference,
                    btnSearch,
                    bvReferenceLine
                }
            };
            Grid.SetRow(gridReference, 2);
            gridPadre.Children.Add(gridReference);
            #endregion

            #region Articles
            var cvArticles = new CollectionView
            {
                ItemTemplate = LoadDataTemplate()
            };
            cvArticles.SetBinding(ItemsView.ItemsSourceProperty, "ArticlesToDisplay");
            cvArticles.SetBinding(VisualElement.IsVisibleProperty, "ArticlesVisible");

            var lblCountArticles = new Label
            {
                FontSize = (double)Application.Current.Resources["fontBoxes"],
                Margin = new Thickness(0, -7.5, 0, 0),
                TextColor = (Color)Application.Current.Resources["Secondary"],
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End
            };
            lblCountArticles.SetBinding(VisualElement.IsVisibleProperty, "ArticlesVisible");
            lblCountArticles.SetBinding(Label.TextProperty, "CountArticles");

            var layoutArticles = new StackLayout
            {
                Padding = new Thickness(10, 0, 10, 0),
                Margin = new Thickness(0, -10, 0, 0),
                Children =
                {
                    cvArticles,
                    lblCountArticles
                }
            };
            Grid.SetRow(layoutArticles, 3);
            layoutArticles.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");
            gridPadre.Children.Add(layoutArticles);
            #endregion

            drawer.MainContent = gridPadre;

            Content = drawer;
        }
    }
}
