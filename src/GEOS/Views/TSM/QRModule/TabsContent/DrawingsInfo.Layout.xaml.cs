/*
 * Builds the drawing view in code: Id and revision editors, a PDF tap, and two tabs (articles with
 * search and category-filter popup, and components). Content and tab switching come from bindings
 * to view-model properties.
 */
using DevExpress.XamarinForms.Editors;
using DevExpress.XamarinForms.Popup;
using DevExpress.XamarinForms.Scheduler;
using FFImageLoading.Forms;
using GEOS.Models.TSM;
using GEOS.Services;
using GEOS.ViewModels.TSM.QRModule;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.TSM.QRModule.TabsContent
{
	public partial class DrawingInfo : ContentView
	{
		/// <summary>
		/// Set only inside InitializeComponent, so it is null until the constructor has run.
		/// </summary>
		private SearchBar searchBar;
		private ListView categoriesList;

		public DrawingInfo()
		{
			InitializeComponent();
		}

		private static object AppResource(string key)
		{
			return Application.Current.Resources[key];
		}

		private static BindingBase Translate(string text)
		{
			// The cast picks the generic ProvideValue, so the translated text comes back as a
			// binding rather than a fixed string.
			return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = text }).ProvideValue(null);
		}

		private void InitializeComponent()
		{
			var numericEditStyle = new Style(typeof(NumericEdit));
			numericEditStyle.Setters.Add(new Setter { Property = EditBase.IsReadOnlyProperty, Value = true });
			numericEditStyle.Setters.Add(new Setter { Property = EditBase.FocusedBorderColorProperty, Value = AppResource("Primary") });
			numericEditStyle.Setters.Add(new Setter { Property = EditBase.FocusedLabelColorProperty, Value = AppResource("Primary") });
			numericEditStyle.Setters.Add(new Setter { Property = EditBase.FocusedBorderThicknessProperty, Value = 1.5 });
			Resources = new ResourceDictionary { numericEditStyle };

			var root = new StackLayout { Padding = new Thickness(5) };

			// Drawing header
			var headerGrid = new Grid
			{
				Margin = new Thickness(5, 0, 7.5, 0),
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = 100 },
					new ColumnDefinition { Width = GridLength.Auto }
				},
				RowDefinitions =
				{
					new RowDefinition { Height = 60 }
				}
			};

			var idEdit = new NumericEdit
			{
				BoxHeight = 45,
				LabelText = "Id",
				TextHorizontalAlignment = TextAlignment.Start,
				AllowNullValue = true
			};
			idEdit.SetBinding(NumericEdit.ValueProperty, "IdDrawing");
			idEdit.SetBinding(EditBase.HasErrorProperty, "IdDrawingError");
			headerGrid.Children.Add(idEdit);

			var revisionEdit = new NumericEdit
			{
				BoxHeight = 45,
				LabelText = "Rev",
				TextHorizontalAlignment = TextAlignment.Start,
				AllowNullValue = true
			};
			revisionEdit.SetBinding(NumericEdit.ValueProperty, "RevisionNumber");
			Grid.SetColumn(revisionEdit, 1);
			revisionEdit.SetBinding(EditBase.HasErrorProperty, "RevisionNumberError");
			headerGrid.Children.Add(revisionEdit);

			var pdfImage = new Image
			{
				Source = "ic_pdf_blue.png",
				VerticalOptions = LayoutOptions.End,
				HeightRequest = 46,
				WidthRequest = 46,
				Margin = new Thickness(0, 0, 0, 2.5)
			};
			Grid.SetColumn(pdfImage, 2);
			var pdfTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			pdfTap.SetBinding(TapGestureRecognizer.CommandProperty, "SearchPDFClicked");
			pdfImage.GestureRecognizers.Add(pdfTap);
			headerGrid.Children.Add(pdfImage);

			root.Children.Add(headerGrid);

			var topSeparator = new BoxView
			{
				HeightRequest = 1,
				Background = new SolidColorBrush((Color)AppResource("Primary")),
				CornerRadius = new CornerRadius(10)
			};
			root.Children.Add(topSeparator);

			// Tabs
			var tabsGrid = new Grid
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

			var articlesTab = new StackLayout();
			Grid.SetColumn(articlesTab, 0);
			Grid.SetRowSpan(articlesTab, 2);
			articlesTab.SetBinding(VisualElement.BackgroundColorProperty, "ArticlesTabColor");
			articlesTab.SetValue(CornerRadiusEffect.CornerRadiusProperty, new CornerRadius(6));
			var articlesTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			articlesTap.SetBinding(TapGestureRecognizer.CommandProperty, "ArticlesTabTapped");
			articlesTab.GestureRecognizers.Add(articlesTap);
			var articlesLabel = new Label
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			articlesLabel.SetBinding(Label.TextProperty, Translate("Articles"));
			articlesLabel.SetBinding(Label.TextColorProperty, "ArticlesTextTabColor");
			articlesLabel.SetBinding(Label.FontAttributesProperty, "ArticlesTabFont");
			Grid.SetRow(articlesLabel, 0);
			articlesTab.Children.Add(articlesLabel);
			tabsGrid.Children.Add(articlesTab);

			var componentsTab = new StackLayout();
			Grid.SetColumn(componentsTab, 1);
			Grid.SetRowSpan(componentsTab, 2);
			componentsTab.SetBinding(VisualElement.BackgroundColorProperty, "ComponentsTabColor");
			componentsTab.SetValue(CornerRadiusEffect.CornerRadiusProperty, new CornerRadius(6));
			var componentsTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			componentsTap.SetBinding(TapGestureRecognizer.CommandProperty, "ComponentsTabTapped");
			componentsTab.GestureRecognizers.Add(componentsTap);
			var componentsLabel = new Label
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			componentsLabel.SetBinding(Label.TextProperty, Translate("Components"));
			componentsLabel.SetBinding(Label.TextColorProperty, "ComponentsTextTabColor");
			componentsLabel.SetBinding(Label.FontAttributesProperty, "ComponentsTabFont");
			Grid.SetRow(componentsLabel, 0);
			componentsTab.Children.Add(componentsLabel);
			tabsGrid.Children.Add(componentsTab);

			root.Children.Add(tabsGrid);

			var bottomSeparator = new BoxView
			{
				HeightRequest = 1,
				Background = new SolidColorBrush((Color)AppResource("Primary")),
				CornerRadius = new CornerRadius(10)
			};
			root.Children.Add(bottomSeparator);

			// Articles tab content
			var articlesContent = new StackLayout();
			articlesContent.SetBinding(VisualElement.IsVisibleProperty, "ArticlesTabVisible");

			var searchGrid = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Auto }
				},
				RowDefinitions =
				{
					new RowDefinition { Height = 50 },
					new RowDefinition { Height = GridLength.Auto }
				}
			};
			if (Device.RuntimePlatform == Device.Android)
				searchGrid.Margin = new Thickness(-5, -10, 10, -2.5);
			else if (Device.RuntimePlatform == Device.iOS)
				searchGrid.Margin = new Thickness(0, -2.5, 5, 5);

			searchBar = new SearchBar();
			searchBar.SetBinding(SearchBar.PlaceholderProperty, Translate("SearchName"));
			searchBar.TextChanged += SearchBar_TextChanged;
			searchGrid.Children.Add(searchBar);

			var filtersStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetColumn(filtersStack, 1);
			var filtersLabel = new Label
			{
				TextColor = (Color)AppResource("Primary"),
				FontSize = (double)AppResource("fontBoxes"),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
			};
			filtersLabel.SetBinding(Label.TextProperty, Translate("Filters"));
			filtersStack.Children.Add(filtersLabel);
			var filtersButton = new ImageButton
			{
				Source = "ic_adjustBlue.png",
				HeightRequest = 25,
				WidthRequest = 25
			};
			filtersButton.Clicked += OpenPopCategory;
			filtersStack.Children.Add(filtersButton);
			searchGrid.Children.Add(filtersStack);

			var filtersScroll = new ScrollView { Orientation = ScrollOrientation.Horizontal };
			Grid.SetRow(filtersScroll, 1);
			Grid.SetColumnSpan(filtersScroll, 2);
			var filtersFlex = new FlexLayout
			{
				Direction = FlexDirection.Row,
				Wrap = FlexWrap.NoWrap,
				JustifyContent = FlexJustify.Start,
				Padding = new Thickness(10, 0, 10, 0),
				Margin = new Thickness(0, 2.5, 0, 2.5)
			};
			filtersFlex.SetBinding(BindableLayout.ItemsSourceProperty, "FiltersList");
			BindableLayout.SetItemTemplate(filtersFlex, CreateFilterBallonTemplate());
			filtersScroll.Content = filtersFlex;
			searchGrid.Children.Add(filtersScroll);

			articlesContent.Children.Add(searchGrid);

			var partsCollection = new CollectionView { Margin = new Thickness(10, 0, 10, 0) };
			partsCollection.SetBinding(ItemsView.ItemsSourceProperty, "DrawingParts_toDisplay");
			partsCollection.ItemTemplate = new DataTemplate(LoadDrawingPartTemplate);
			articlesContent.Children.Add(partsCollection);

			var partsCountLabel = new Label
			{
				TextColor = (Color)AppResource("Secondary"),
				VerticalOptions = LayoutOptions.EndAndExpand,
				Margin = new Thickness(0, -7, 0, -2.5),
				FontSize = (double)AppResource("fontBoxes")
			};
			partsCountLabel.SetBinding(Label.TextProperty, "DrawingPartsCount");
			articlesContent.Children.Add(partsCountLabel);

			root.Children.Add(articlesContent);

			// Components tab content
			var componentsContent = new StackLayout();
			componentsContent.SetBinding(VisualElement.IsVisibleProperty, "ComponentsTabVisible");

			var componentsCollection = new CollectionView { Margin = new Thickness(10, 0, 10, 0) };
			componentsCollection.SetBinding(ItemsView.ItemsSourceProperty, "Module.Drawing.Components");
			componentsCollection.ItemTemplate = CreateComponentTemplate();
			componentsContent.Children.Add(componentsCollection);

			var componentsCountLabel = new Label
			{
				TextColor = (Color)AppResource("Secondary"),
				VerticalOptions = LayoutOptions.EndAndExpand,
				Margin = new Thickness(0, -7, 0, -2.5),
				FontSize = (double)AppResource("fontBoxes")
			};
			componentsCountLabel.SetBinding(Label.TextProperty, "DrawingComponentsCount");
			componentsContent.Children.Add(componentsCountLabel);

			root.Children.Add(componentsContent);

			// Category filter popup
			var categoryPopup = new DXPopup
			{
				CornerRadius = new CornerRadius(25),
				VerticalAlignment = PopupVerticalAlignment.Stretch
			};
			categoryPopup.SetBinding(DXPopup.IsOpenProperty, "Pop_Category");

			var popupContent = new StackLayout
			{
				BackgroundColor = Color.WhiteSmoke,
				HeightRequest = 300,
				Padding = new Thickness(20),
				Orientation = StackOrientation.Vertical
			};
			popupContent.SetValue(CornerRadiusEffect.CornerRadiusProperty, new CornerRadius(25));

			var popupHeader = new StackLayout { Orientation = StackOrientation.Horizontal };
			var categoryTitle = new Label
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				TextColor = Color.FromHex("#00509F"),
				FontSize = (double)AppResource("popupsTitles"),
				Margin = new Thickness(13, 0, 0, 0)
			};
			categoryTitle.SetBinding(Label.TextProperty, Translate("Category"));
			popupHeader.Children.Add(categoryTitle);
			var closeImage = new Image
			{
				Source = "ic_close",
				WidthRequest = 25,
				HeightRequest = 25,
				HorizontalOptions = LayoutOptions.End
			};
			var closeTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			closeTap.Tapped += ClosePopCategory;
			closeImage.GestureRecognizers.Add(closeTap);
			popupHeader.Children.Add(closeImage);
			popupContent.Children.Add(popupHeader);

			var separatorGrid = new Grid();
			var separatorLine = new Label
			{
				Background = new SolidColorBrush(Color.FromHex("#00509F")),
				ScaleY = 0.1,
				Scale = 1,
				Margin = new Thickness(0, -17, 0, 0)
			};
			Grid.SetRow(separatorLine, 1);
			separatorGrid.Children.Add(separatorLine);
			popupContent.Children.Add(separatorGrid);

			categoriesList = new ListView { HasUnevenRows = false };
			categoriesList.SetBinding(ListView.ItemsSourceProperty, "CategoriesList");
			categoriesList.ItemSelected += categoriesList_ItemSelected;
			categoriesList.SetValue(CornerRadiusEffect.CornerRadiusProperty, new CornerRadius(20));
			categoriesList.ItemTemplate = LoadDataTemplate();
			popupContent.Children.Add(categoriesList);

			var applyButton = new Button
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.EndAndExpand
			};
			applyButton.SetBinding(Button.TextProperty, Translate("Apply"));
			if (Device.RuntimePlatform == Device.iOS)
				applyButton.WidthRequest = 100;
			applyButton.SetBinding(Button.CommandProperty, "ApplyCategoriesFilter");
			applyButton.Clicked += Button_Clicked;
			popupContent.Children.Add(applyButton);

			categoryPopup.Content = popupContent;
			root.Children.Add(categoryPopup);

			Content = root;
		}
	}
}
