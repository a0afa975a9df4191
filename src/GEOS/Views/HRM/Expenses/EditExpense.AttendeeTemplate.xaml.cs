/*
 * Builds the row template for one expense attendee: a round avatar of a coloured box under a
 * cached image, the attendee's name, and a close icon. Tapping the icon runs the page view model's
 * RemoveAttendee command with that row's attendee as its parameter.
 */
using FFImageLoading.Forms;
using GEOS.Models;
using GEOS.ViewModels.HRM.Expenses;
using Xamarin.Forms;

namespace GEOS.Views.HRM.Expenses
{
	public partial class EditExpense : ContentPage
	{
		static DataTemplate CreateAttendeeTemplate()
		{
			// The factory runs for each row, so every item gets its own controls.
			return new DataTemplate(() =>
			{
				// A radius of 18 is half the 36-unit cell, so the box draws as a circle.
				var avatarBackground = new BoxView
				{
					CornerRadius = new CornerRadius(18)
				};
				avatarBackground.SetBinding(VisualElement.BackgroundColorProperty, nameof(AttendeePersonInfo.BackgroundColor));

				var avatarImage = new CachedImage
				{
					Aspect = Aspect.AspectFit
				};
				avatarImage.SetBinding(CachedImage.SourceProperty, nameof(AttendeePersonInfo.ImageSource));

				var avatarGrid = new Grid
				{
					RowDefinitions = { new RowDefinition { Height = 36 } },
					ColumnDefinitions = { new ColumnDefinition { Width = 36 } }
				};
				avatarGrid.Children.Add(avatarBackground);
				// Both children share the single cell, and the image is added second, so it draws
				// above the background.
				avatarGrid.Children.Add(avatarImage);

				var nameLabel = new Label
				{
					VerticalTextAlignment = TextAlignment.Center
				};
				nameLabel.SetBinding(Label.TextProperty, nameof(AttendeePersonInfo.Name));
				nameLabel.SetDynamicResource(Label.FontSizeProperty, "dropDownItemFontSize");
				nameLabel.SetDynamicResource(Label.TextColorProperty, "TextBoxsColor");

				var removeTap = new TapGestureRecognizer
				{
					NumberOfTapsRequired = 1
				};
				// The row's context is the attendee, so the command is found on the nearest
				// ancestor whose context is an EditExpenseViewModel.
				removeTap.SetBinding(TapGestureRecognizer.CommandProperty,
					new Binding("RemoveAttendee",
						source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(EditExpenseViewModel))));
				// "." binds the row's attendee itself as the parameter.
				removeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

				var removeImage = new Image
				{
					Source = "ic_shortcut_close",
					WidthRequest = 25d,
					HeightRequest = 25d,
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center
				};
				removeImage.GestureRecognizers.Add(removeTap);

				var root = new StackLayout
				{
					Margin = new Thickness(20d, 10d, 10d, 0d),
					Orientation = StackOrientation.Horizontal
				};
				root.Children.Add(avatarGrid);
				root.Children.Add(nameLabel);
				root.Children.Add(removeImage);
				return root;
			});
		}
	}
}
