/*
 * Builds the row templates for a comments view in code and looks up shared style resources for
 * them. The first template shows an enumerated item as a small image beside its localized name.
 * The second shows an active filter as a rounded pill with a close icon. Tapping the icon sends
 * the filter item to the RemoveFromFilter command of an ancestor View_Comments_ViewModel. Both
 * templates call FindStaticResource when each row is created, not when the template is built, so a
 * missing key fails at render time.
 */
using System.Collections.Generic;
using System.ComponentModel;
using FFImageLoading.Forms;
using GEOS.Models;
using GEOS.ViewModels.TSM.Services;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.TSM.Services.DrawerViews
{
	public partial class View_Job_Comments : ContentView, INotifyPropertyChanged
	{
		/// <summary>
		/// Each row is 30 units high, with an auto-width image column and a label that fills the
		/// remaining width.
		/// </summary>
		private DataTemplate CreateEnumeratedItemTemplate()
		{
			return new DataTemplate(() =>
			{
				Grid grid = new Grid
				{
					RowDefinitions =
					{
						new RowDefinition { Height = new GridLength(30.0) }
					},
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = GridLength.Auto },
						new ColumnDefinition { Width = GridLength.Star }
					},
					Padding = new Thickness(4.0)
				};

				CachedImage cachedImage = new CachedImage
				{
					HeightRequest = 25.0,
					WidthRequest = 25.0,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					LoadingPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("ic_userDefault.png"),
					Aspect = Aspect.AspectFit
				};
				cachedImage.SetBinding(CachedImage.SourceProperty, nameof(EnumeratedItem.ImageURL));
				grid.Children.Add(cachedImage);

				Label label = new Label
				{
					VerticalTextAlignment = TextAlignment.Center
				};
				label.SetBinding(Label.TextProperty, nameof(EnumeratedItem.Namel18N));
				Grid.SetColumn(label, 1);
				// A boxed value can only be unboxed to its exact type, so this cast throws unless
				// the resource holds a double.
				label.FontSize = (double)FindStaticResource("dropDownItemFontSize");
				grid.Children.Add(label);

				return grid;
			});
		}

		private DataTemplate CreateFilterBallonTemplate()
		{
			return new DataTemplate(() =>
			{
				Grid grid = new Grid
				{
					Margin = new Thickness(0.0, 0.0, 5.0, 0.0),
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = GridLength.Auto },
						new ColumnDefinition { Width = GridLength.Auto }
					},
					RowDefinitions =
					{
						new RowDefinition { Height = new GridLength(28.0) }
					}
				};

				BoxView boxView = new BoxView
				{
					BackgroundColor = (Color)FindStaticResource("Primary"),
					CornerRadius = new CornerRadius(12.0)
				};
				// Spanning both columns puts the rounded background behind both the label and the
				// close icon.
				Grid.SetColumnSpan(boxView, 2);
				grid.Children.Add(boxView);

				Label label = new Label
				{
					TextColor = Color.White,
					Margin = new Thickness(12.5, 0.0, 2.5, 0.0),
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center
				};
				label.SetBinding(Label.TextProperty, nameof(FilterBallon.ValueToDisplay));
				grid.Children.Add(label);

				Image image = new Image
				{
					Source = "ic_closeWhite.png",
					BackgroundColor = Color.Transparent,
					WidthRequest = 14.0,
					HeightRequest = 14.0,
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center,
					Margin = new Thickness(0.0, 0.0, 10.0, 0.0)
				};
				Grid.SetColumn(image, 1);
				TouchEffect.SetPressedOpacity(image, 0.2);

				TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
				// Binding "." passes the whole FilterBallon item as the parameter, so the command
				// knows which filter to remove.
				tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
				// The row's own binding context is the balloon, so the command is resolved from
				// the nearest ancestor whose binding context is View_Comments_ViewModel.
				tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("RemoveFromFilter", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(View_Comments_ViewModel))));
				image.GestureRecognizers.Add(tapGestureRecognizer);
				grid.Children.Add(image);

				return grid;
			});
		}

		private object FindStaticResource(string key)
		{
			// The search starts at this view and walks up the parent chain. The first dictionary
			// with the key wins, so nearer resources shadow outer ones.
			for (Element element = this; element != null; element = element.Parent)
			{
				if (element is VisualElement visualElement && visualElement.Resources != null && visualElement.Resources.TryGetValue(key, out object value))
				{
					return value;
				}
				if (element is Application application && application.Resources != null && application.Resources.TryGetValue(key, out object applicationValue))
				{
					return applicationValue;
				}
			}
			// This fallback covers a view not yet attached to the application tree.
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out object currentValue))
			{
				return currentValue;
			}
			throw new KeyNotFoundException("StaticResource not found for key " + key);
		}
	}
}
