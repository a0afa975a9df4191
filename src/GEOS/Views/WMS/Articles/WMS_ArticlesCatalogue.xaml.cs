/*
 * Builds the articles catalogue page in code rather than XAML. A right-side drawer lists
 * categories, and the main content shows an impersonation banner, the selected-category chip, a
 * reference search with scanner and search commands, and the article list with its count. Every
 * binding here is a path on the page's BindingContext. Category rows nest three levels: top-level
 * rows come from CategoryItemTemplate, second-level rows from the subcategory template, and
 * third-level rows from the leaf label template.
 */
using DevExpress.XamarinForms.Editors;
using DevExpress.XamarinForms.Navigation;
using DevExpress.XamarinForms.Navigation.Internal;
using GEOS.Services;
using GEOS.ViewModels;
using GEOS.ViewModels.WMS.Articles;
using Plugin.Fingerprint;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.WMS.Articles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WMS_ArticlesCatalogue : ContentPage
    {
        #region Layout

        /// <summary>
        /// Other partial files open and close this drawer through IsDrawerOpened, so
        /// InitializeComponent must assign it before any of those handlers run.
        /// </summary>
        private DrawerView drawer;

        /// <summary>
        /// Builds the page in code: a right-side drawer holds the categories, and the main grid
        /// stacks banner, category filter, search and articles in rows 0 to 3. Only the article row
        /// takes the remaining height.
        /// </summary>
        private void InitializeComponent()
        {
            SetBinding(Page.TitleProperty, new TranslateExtension { Text = "ArticlesCatalogue" }.ProvideValue(null));
            Shell.SetBackButtonBehavior(this, new BackButtonBehavior
            {
                IconOverride = Device.RuntimePlatform == Device.iOS ? (ImageSource)"ic_arrow_back_ios" : null
            });

            drawer = new DrawerView
            {
                DrawerPosition = Position.Right,
                DrawerBehavior = DrawerBehavior.SlideOnTop,
                ScrimColor = Color.FromRgba(0, 0, 0, 128),
                IsDrawerShadowVisible = true,
                DrawerShadowHeight = 3,
                DrawerShadowRadius = 10,
                IsDrawerOpened = false
            };
            drawer.SetValue(DrawerView.DrawerWidthProperty, new TabItemLengthConverter().ConvertFromInvariantString("275"));

            // Categories shown in the drawer
            var drawerContent = new StackLayout { Padding = new Thickness(10) };
            var categoriesView = new CollectionView();
            categoriesView.SetBinding(ItemsView.ItemsSourceProperty, "CategoriesToDisplay");
            var categoryTemplateLoader = new CategoryItemTemplate { root = this };
            var categoryTemplate = new DataTemplate(categoryTemplateLoader.LoadDataTemplate);
            categoryTemplateLoader.parentValues = new object[] { categoryTemplate, categoriesView, drawerContent, drawer, this };
            categoriesView.ItemTemplate = categoryTemplate;
            drawerContent.Children.Add(categoriesView);

            var mainGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            // Impersonation banner
            var impersonateFrame = new Frame
            {
                BackgroundColor = Color.FromRgb(0, 80, 159),
                HeightRequest = -10,
                Margin = new Thickness(-1.5, 0, -1.5, -10)
            };
            impersonateFrame.SetBinding(VisualElement.IsVisibleProperty, "IsImpersonate");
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
            var impersonateUserLabel = new Label { TextColor = Color.White };
            impersonateUserLabel.SetBinding(Label.TextProperty, "ImpersonateUser");
            impersonateUserLabel.FontSize = 14;
            impersonateLayout.Children.Add(impersonateUserLabel);
            impersonateFrame.Content = impersonateLayout;
            mainGrid.Children.Add(impersonateFrame);

            // Selected category filter
            var categoryFilterGrid = new Grid
            {
                Padding = new Thickness(10, 0, 10, 0),
                Margin = new Thickness(0, 0, 0, 5),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(28) }
                }
            };
            Grid.SetRow(categoryFilterGrid, 1);
            categoryFilterGrid.SetBinding(VisualElement.IsVisibleProperty, "HaveCategorySelected");

            var categoryBackground = new BoxView
            {
                BackgroundColor = (Color)Application.Current.Resources["Primary"],
                CornerRadius = new CornerRadius(12)
            };
            Grid.SetColumnSpan(categoryBackground, 2);
            categoryFilterGrid.Children.Add(categoryBackground);

            var categoryLabel = new Label();
            categoryLabel.SetBinding(Label.TextProperty, "SelectedCategory.ValueToDisplay");
            categoryLabel.TextColor = Color.White;
            categoryLabel.Margin = new Thickness(12.5, 0, 2.5, 0);
            categoryLabel.HorizontalTextAlignment = TextAlignment.Center;
            categoryLabel.VerticalTextAlignment = TextAlignment.Center;
            categoryFilterGrid.Children.Add(categoryLabel);

            var removeCategoryImage = new Image
            {
                Source = "ic_closeWhite.png",
                BackgroundColor = Color.Transparent,
                WidthRequest = 14,
                HeightRequest = 14,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 0)
            };
            Grid.SetColumn(removeCategoryImage, 1);
            TouchEffect.SetPressedOpacity(removeCategoryImage, 0.2);
            var removeCategoryTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            removeCategoryTap.SetBinding(TapGestureRecognizer.CommandProperty, "RemoveCategoryFilter");
            removeCategoryImage.GestureRecognizers.Add(removeCategoryTap);
            categoryFilterGrid.Children.Add(removeCategoryImage);
            mainGrid.Children.Add(categoryFilterGrid);

            // Search by reference
            var searchGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(1) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(75, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) }
                },
                Padding = new Thickness(10, -10, 10, 10),
                RowSpacing = 10
            };
            Grid.SetRow(searchGrid, 2);

            var referenceEdit = new TextEdit();
            referenceEdit.SetBinding(EditBase.LabelTextProperty, new TranslateExtension { Text = "Reference" }.ProvideValue(null));
            referenceEdit.SetBinding(TextEditBase.TextProperty, "Reference");
            referenceEdit.SetBinding(EditBase.HasErrorProperty, "Error_reference");
            referenceEdit.EndIcon = "ic_scanner.png";
            referenceEdit.EndIconColor = (Color)Application.Current.Resources["Primary"];
            referenceEdit.SetBinding(EditBase.EndIconCommandProperty, "ScannerButtonClick");
            searchGrid.Children.Add(referenceEdit);

            var searchButton = new Button { ImageSource = "ic_searchblue" };
            Grid.SetColumn(searchButton, 1);
            searchButton.SetBinding(Button.CommandProperty, "SearchButton");
            searchButton.VerticalOptions = LayoutOptions.End;
            searchButton.HeightRequest = 55;
            searchGrid.Children.Add(searchButton);

            var separator = new BoxView { BackgroundColor = (Color)Application.Current.Resources["Primary"] };
            Grid.SetRow(separator, 1);
            Grid.SetColumnSpan(separator, 2);
            searchGrid.Children.Add(separator);
            mainGrid.Children.Add(searchGrid);

            // Articles list
            var articlesLayout = new StackLayout();
            Grid.SetRow(articlesLayout, 3);
            articlesLayout.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");
            articlesLayout.Padding = new Thickness(10, 0, 10, 0);
            articlesLayout.Margin = new Thickness(0, -10, 0, 0);

            var articlesView = new CollectionView();
            articlesView.SetBinding(ItemsView.ItemsSourceProperty, "ArticlesToDisplay");
            articlesView.SetBinding(VisualElement.IsVisibleProperty, "ArticlesVisible");
            articlesView.ItemTemplate = new DataTemplate(LoadArticleTemplate);
            articlesLayout.Children.Add(articlesView);

            var countLabel = new Label();
            countLabel.SetBinding(VisualElement.IsVisibleProperty, "ArticlesVisible");
            countLabel.Margin = new Thickness(0, -7.5, 0, 0);
            countLabel.SetBinding(Label.TextProperty, "CountArticles");
            countLabel.TextColor = (Color)Application.Current.Resources["Secondary"];
            countLabel.HorizontalOptions = LayoutOptions.Start;
            countLabel.VerticalOptions = LayoutOptions.End;
            countLabel.FontSize = (double)Application.Current.Resources["fontBoxes"];
            articlesLayout.Children.Add(countLabel);
            mainGrid.Children.Add(articlesLayout);

            drawer.DrawerContent = drawerContent;
            drawer.MainContent = mainGrid;
            Content = drawer;
        }

        /// <summary>
        /// Row of a top-level category in the drawer: a tappable header (arrow and bold name) and,
        /// while expanded, its subcategories, whose rows hold the third level.
        /// </summary>
        private sealed class CategoryItemTemplate
        {
            /// <summary>
            /// The page whose template factories are called, so it must be set before the first
            /// category row is realized.
            /// </summary>
            internal WMS_ArticlesCatalogue root;
            internal object[] parentValues;

            /// <summary>
            /// The DataTemplate calls this once per realized category, so each row gets its own
            /// view tree.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var categoryGrid = new Grid
                {
                    Padding = new Thickness(2.5),
                    RowSpacing = 5
                };
                categoryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                categoryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var headerGrid = new Grid();
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                TouchEffect.SetPressedOpacity(headerGrid, 0.2);

                var headerTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                headerTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("CategoryClicked",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(WMS_ArticlesCatalogueViewModel))));
                // "." passes the tapped category object itself as the command parameter.
                headerTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                headerGrid.GestureRecognizers.Add(headerTap);

                var arrowImage = new Image
                {
                    WidthRequest = 25,
                    HeightRequest = 25
                };
                // When ShowExpandImage is false the arrow is hidden, and the Auto column shrinks
                // so the name moves to the left edge.
                arrowImage.SetBinding(VisualElement.IsVisibleProperty, "ShowExpandImage");
                arrowImage.SetBinding(Image.SourceProperty, "ArrowSource");
                headerGrid.Children.Add(arrowImage);

                var nameLabel = new Label
                {
                    TextColor = (Color)Application.Current.Resources["Primary"],
                    LineBreakMode = LineBreakMode.WordWrap,
                    FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Center
                };
                nameLabel.SetBinding(Label.TextProperty, "NameToDisplay");
                Grid.SetColumn(nameLabel, 1);
                headerGrid.Children.Add(nameLabel);
                categoryGrid.Children.Add(headerGrid);

                var subCategoriesLayout = new StackLayout();
                Grid.SetRow(subCategoriesLayout, 1);
                subCategoriesLayout.SetBinding(VisualElement.IsVisibleProperty, "IsExpanded");
                subCategoriesLayout.SetBinding(BindableLayout.ItemsSourceProperty, "SubCategories");
                // The leaf template is passed into the nested overload. Second-level rows
                // therefore render their children as plain labels, which fixes the depth at three
                // levels. Both templates are created anew for each top-level row.
                BindableLayout.SetItemTemplate(subCategoriesLayout, root.CreateSubCategoryTemplate(root.CreateSubCategoryTemplate()));
                categoryGrid.Children.Add(subCategoriesLayout);

                return categoryGrid;
            }
        }

        #endregion
    }
}
