/*
 * Builds one row of the connector catalogue list in code, for use as an item template, with no
 * XAML. LoadConnectorTemplate lays out a three-row grid: a red canceled banner, the connector
 * picture beside a table of details, and a thin separator. It builds that table with
 * CreateCaptionLabel and CreateValueLabel. Captions get translated text through TranslateText, and
 * colours and font sizes come from FindStaticResource. Tapping the row sends the row's bound item
 * to the page view model's ConnectorClicked command.
 */
using GEOS.Models.CCM;
using GEOS.ViewModels.CCM;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.Resources;
using Plugin.XamarinFormsSaveOpenPDFPackage;
using Newtonsoft.Json;
using System.Net.Http;
using DevExpress.XamarinForms.Grid;
using DevExpress.XamarinForms.Editors;
using GEOS.Models;
using DevExpress.XamarinForms.Core;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Extensions;

namespace GEOS.Views.CCM
{
	public partial class CCatalogueManager : ContentPage
	{
		private View LoadConnectorTemplate()
		{
			// The star widths split the space 45:55 after the 10-unit side padding. At a 400-unit
			// width, the 380 left over gives 171 to the picture and 209 to the details. The Auto
			// first row collapses when the banner is hidden, and the 150 row fixes the picture and
			// details height.
			var connectorGrid = new Grid
			{
				Padding = new Thickness(10, 7.5, 10, 0),
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(45, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(55, GridUnitType.Star) }
				},
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = 150 },
					new RowDefinition { Height = 5 }
				}
			};
			connectorGrid.SetValue(TouchEffect.PressedOpacityProperty, 0.5);

			var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			// The row's own binding context is the item, so the command is found on the nearest
			// ancestor whose BindingContext is a CCatalogueManagerViewModel.
			tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
				new Binding("ConnectorClicked", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(CCatalogueManagerViewModel))));
			// The "." path passes the whole bound item as the command parameter, not one of its
			// properties.
			tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
			connectorGrid.GestureRecognizers.Add(tapGesture);

			// Canceled banner
			var canceledGrid = new Grid { HeightRequest = 22 };
			// The banner has no row set, so it sits in row 0 across both columns.
			Grid.SetColumnSpan(canceledGrid, 2);
			canceledGrid.SetBinding(VisualElement.IsVisibleProperty, "IsCanceled");
			canceledGrid.Children.Add(new BoxView { CornerRadius = 5, BackgroundColor = Xamarin.Forms.Color.Red });
			var canceledLabel = new Label
			{
				TextColor = Xamarin.Forms.Color.White,
				FontSize = (double)FindStaticResource("dropDownItemFontSize"),
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center
			};
			canceledLabel.SetBinding(Label.TextProperty, TranslateText("Canceled"));
			canceledGrid.Children.Add(canceledLabel);
			connectorGrid.Children.Add(canceledGrid);

			// Connector picture
			var connectorImage = new FFImageLoading.Forms.CachedImage
			{
				LoadingPlaceholder = "empty.jpg",
				Aspect = Aspect.AspectFit
			};
			Grid.SetColumn(connectorImage, 0);
			Grid.SetRow(connectorImage, 1);
			connectorImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "FirstImage");
			connectorGrid.Children.Add(connectorImage);

			// Connector details
			var detailsGrid = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Star }
				}
			};
			Grid.SetColumn(detailsGrid, 1);
			Grid.SetRow(detailsGrid, 1);

			// Captions fill rows 0 to 5 of column 0, and each has a value in column 1 at the same
			// row index.
			detailsGrid.Children.Add(CreateCaptionLabel("Reference", 0));
			detailsGrid.Children.Add(CreateCaptionLabel("Family", 1));
			detailsGrid.Children.Add(CreateCaptionLabel("SubFamily", 2));
			detailsGrid.Children.Add(CreateCaptionLabel("Cavities", 3));
			detailsGrid.Children.Add(CreateCaptionLabel("Color", 4));
			detailsGrid.Children.Add(CreateCaptionLabel("Gender", 5));

			detailsGrid.Children.Add(CreateValueLabel("Reference", 0));
			var familyLabel = CreateValueLabel("Family.Name", 1);
			// Only the family name is cut with an ellipsis; the other values wrap.
			familyLabel.LineBreakMode = LineBreakMode.TailTruncation;
			detailsGrid.Children.Add(familyLabel);
			detailsGrid.Children.Add(CreateValueLabel("SubFamily.Name", 2));
			detailsGrid.Children.Add(CreateValueLabel("Cavities", 3));

			var colorGrid = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = 20 },
					new ColumnDefinition { Width = GridLength.Star }
				}
			};
			// The colour cell takes row 4 in place of a plain value label.
			Grid.SetRow(colorGrid, 4);
			Grid.SetColumn(colorGrid, 1);

			var colorFrame = new Frame
			{
				HasShadow = true,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			// On any platform other than Android or iOS, the frame keeps its default corner
			// radius.
			if (Device.RuntimePlatform == Device.Android)
				colorFrame.CornerRadius = 50;
			else if (Device.RuntimePlatform == Device.iOS)
				colorFrame.CornerRadius = 10;
			colorFrame.SetBinding(VisualElement.IsVisibleProperty, "Color.HaveColor");
			colorFrame.SetBinding(VisualElement.BackgroundColorProperty, "Color.HtmlColor");
			colorGrid.Children.Add(colorFrame);

			var colorImage = new Image
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			// The swatch frame shows when the colour has one, and the image shows when it is
			// transparent or multicolour. Both take the same HtmlColor value.
			colorImage.SetBinding(VisualElement.IsVisibleProperty, "Color.IsTransparentOrMulticolor");
			colorImage.SetBinding(Image.SourceProperty, "Color.HtmlColor");
			colorGrid.Children.Add(colorImage);

			var colorNameLabel = new Label
			{
				TextColor = (Xamarin.Forms.Color)FindStaticResource("TextBoxsColor"),
				VerticalTextAlignment = TextAlignment.Center
			};
			Grid.SetColumn(colorNameLabel, 1);
			colorNameLabel.SetBinding(Label.TextProperty, "Color.Name");
			colorGrid.Children.Add(colorNameLabel);
			detailsGrid.Children.Add(colorGrid);

			detailsGrid.Children.Add(CreateValueLabel("GenderProperties.Namel18N", 5));
			connectorGrid.Children.Add(detailsGrid);

			// Separator
			var separator = new BoxView
			{
				BackgroundColor = Xamarin.Forms.Color.LightGray,
				HeightRequest = 0.5,
				VerticalOptions = LayoutOptions.End
			};
			Grid.SetRow(separator, 2);
			Grid.SetColumnSpan(separator, 2);
			connectorGrid.Children.Add(separator);

			return connectorGrid;
		}

		/// <summary>
		/// Caption labels stay in column 0 because no column is set.
		/// </summary>
		private Label CreateCaptionLabel(string textKey, int row)
		{
			var label = new Label { TextColor = (Xamarin.Forms.Color)FindStaticResource("Primary") };
			Grid.SetRow(label, row);
			label.SetBinding(Label.TextProperty, TranslateText(textKey));
			return label;
		}

		/// <summary>
		/// The path is an ordinary binding path on the row item, so dotted paths such as
		/// Family.Name walk nested properties.
		/// </summary>
		private Label CreateValueLabel(string path, int row)
		{
			var label = new Label { TextColor = (Xamarin.Forms.Color)FindStaticResource("TextBoxsColor") };
			Grid.SetRow(label, row);
			Grid.SetColumn(label, 1);
			label.SetBinding(Label.TextProperty, path);
			return label;
		}

		private static BindingBase TranslateText(string key)
		{
			// The translate markup extension is run by hand with no service provider, to get the
			// binding it would give in XAML.
			return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);
		}

		private object FindStaticResource(string key)
		{
			// The page's own resources are checked first, then the application's. The application
			// dictionary's indexer throws if the key is in neither.
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			return Application.Current.Resources[key];
		}
	}
}
