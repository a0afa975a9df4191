/*
 * Builds, in code, the view shown for each expense in this popup's list: a swipeable card with a
 * coloured type icon, type name, summary, attendee badge, date, attachment flag, amount with
 * currency symbol and payment image. Every visual is bound by property name to the item's binding
 * context, so the expense type must expose names such as ImageName, HtmlColor, Tot_Amount and
 * SwipeText; Xamarin bindings to a missing name fail silently and show nothing. Double-tap and
 * swipe both reach commands on the nearest ancestor whose binding context is an
 * EditReportViewModel, not on the item itself.
 */
using DevExpress.XamarinForms.CollectionView;
using GEOS.ViewModels.HRM.Expenses.Reports;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using SwipeItem = DevExpress.XamarinForms.CollectionView.SwipeItem;

namespace GEOS.Views.HRM.Expenses.Reports;

public partial class EditReport_PopUpToManageExpenses : PopupPage
{
	/// <summary>
	/// Each call builds a new, unshared tree and returns its root SwipeContainer typed as object.
	/// </summary>
	private object LoadDataTemplate()
	{
		// Two 22-unit text rows plus a 5-unit spacer; column 0 is a fixed 50.5 for the icon, the
		// star column takes the text and the auto column sizes to the details block.
		var itemGrid = new Grid
		{
			Padding = new Thickness(4),
			RowDefinitions =
			{
				new RowDefinition { Height = 22 },
				new RowDefinition { Height = 22 },
				new RowDefinition { Height = 5 },
			},
			ColumnDefinitions =
			{
				new ColumnDefinition { Width = 50.5 },
				new ColumnDefinition { Width = GridLength.Star },
				new ColumnDefinition { Width = GridLength.Auto },
			},
		};

		// Requiring two taps keeps a single tap free for whatever the list itself does with it.
		var doubleTap = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
		// FindAncestorBindingContext walks up the parents until a binding context of type
		// EditReportViewModel is found; a plain path would look for OpenExpense on the expense
		// item and find nothing.
		doubleTap.SetBinding(TapGestureRecognizer.CommandProperty,
			new Binding("OpenExpense", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(EditReportViewModel))));
		// Only the item's ID is passed here, whereas the swipe action passes the whole item.
		doubleTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
		itemGrid.GestureRecognizers.Add(doubleTap);

		// Expense type icon on a coloured background
		var typeImage = new Image
		{
			Margin = new Thickness(-16),
			HeightRequest = 44,
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Center,
		};
		typeImage.SetBinding(Image.SourceProperty, "ImageName");

		var typeFrame = new Frame
		{
			CornerRadius = Device.RuntimePlatform == Device.Android ? 50f : Device.RuntimePlatform == Device.iOS ? 25f : 0f,
			HasShadow = false,
			Content = typeImage,
		};
		typeFrame.SetBinding(VisualElement.BackgroundColorProperty, "HtmlColor");
		// Spanning both text rows sets the icon beside the type name and summary.
		Grid.SetRowSpan(typeFrame, 2);
		Grid.SetRow(typeFrame, 0);
		Grid.SetColumn(typeFrame, 0);
		itemGrid.Children.Add(typeFrame);

		var typeLabel = new Label
		{
			FontSize = 14,
			TextColor = Color.DimGray,
			FontAttributes = FontAttributes.Bold,
		};
		typeLabel.SetBinding(Label.TextProperty, "TypeName");
		Grid.SetColumn(typeLabel, 1);
		Grid.SetRow(typeLabel, 0);
		itemGrid.Children.Add(typeLabel);

		var summaryLabel = new Label
		{
			FontSize = 14,
			TextColor = Color.DimGray,
			LineBreakMode = LineBreakMode.TailTruncation,
		};
		summaryLabel.SetBinding(Label.TextProperty, "Summary");
		Grid.SetColumn(summaryLabel, 1);
		Grid.SetRow(summaryLabel, 1);
		itemGrid.Children.Add(summaryLabel);

		// Right-hand column: attendees, date, attachment, amount and payment method
		var detailsGrid = new Grid
		{
			RowDefinitions =
			{
				new RowDefinition { Height = 22 },
				new RowDefinition { Height = 22 },
			},
			ColumnDefinitions =
			{
				new ColumnDefinition { Width = GridLength.Star },
				new ColumnDefinition { Width = GridLength.Auto },
			},
		};
		// Occupies the auto column across both text rows, leaving the spacer row empty.
		Grid.SetColumn(detailsGrid, 2);
		Grid.SetRowSpan(detailsGrid, 2);

		var headerGrid = new Grid
		{
			HorizontalOptions = LayoutOptions.End,
			ColumnDefinitions =
			{
				new ColumnDefinition { Width = GridLength.Auto },
				new ColumnDefinition { Width = GridLength.Auto },
				new ColumnDefinition { Width = GridLength.Star },
				new ColumnDefinition { Width = GridLength.Auto },
			},
		};
		// The header spans both detail columns so badge, date and attachment use the full width,
		// while row 1 splits between amount and payment image.
		Grid.SetColumnSpan(headerGrid, 2);
		Grid.SetRow(headerGrid, 0);

		var attendeesBadge = new Grid
		{
			VerticalOptions = LayoutOptions.Center,
			ColumnDefinitions = { new ColumnDefinition { Width = 15 } },
			RowDefinitions = { new RowDefinition { Height = 15 } },
		};
		attendeesBadge.SetBinding(VisualElement.IsVisibleProperty, "HaveAttendees");

		// A radius of 7.5, half of the 15-unit cell, makes the background a circle.
		var badgeBackground = new BoxView { CornerRadius = new CornerRadius(7.5) };
		// The page's own Resources are tried first; the fallback indexer on the application
		// resources throws if "Primary" is absent there too, and both paths cast the value to
		// Color.
		if (Resources != null && Resources.TryGetValue("Primary", out var primary))
			badgeBackground.BackgroundColor = (Color)primary;
		else
			badgeBackground.BackgroundColor = (Color)Application.Current.Resources["Primary"];
		attendeesBadge.Children.Add(badgeBackground);

		var attendeesLabel = new Label
		{
			TextColor = Color.White,
			HorizontalTextAlignment = TextAlignment.Center,
			VerticalTextAlignment = TextAlignment.Center,
			FontSize = 9,
		};
		attendeesLabel.SetBinding(Label.TextProperty, "NumberAttendees");
		attendeesBadge.Children.Add(attendeesLabel);
		headerGrid.Children.Add(attendeesBadge);

		// The negative left margin pulls the employee icon against the count badge.
		var attendeesImage = new Image
		{
			Source = "ic_employeeBlue",
			Margin = new Thickness(-7.5, 0, -2.5, 0),
			VerticalOptions = LayoutOptions.Center,
			HeightRequest = 15,
			WidthRequest = 15,
		};
		Grid.SetColumn(attendeesImage, 1);
		// Shown and hidden together with the badge by the same HaveAttendees flag.
		attendeesImage.SetBinding(VisualElement.IsVisibleProperty, "HaveAttendees");
		headerGrid.Children.Add(attendeesImage);

		var dateLabel = new Label
		{
			FontSize = 12,
			FontAttributes = FontAttributes.Bold,
			TextColor = Color.DimGray,
			VerticalTextAlignment = TextAlignment.Center,
		};
		dateLabel.SetBinding(Label.TextProperty, "Date");
		Grid.SetColumn(dateLabel, 2);
		headerGrid.Children.Add(dateLabel);

		var attachImage = new Image
		{
			Source = "ic_attach",
			VerticalOptions = LayoutOptions.Center,
			Margin = new Thickness(-2.5, 0, 0, 0),
			WidthRequest = 15,
			HeightRequest = 15,
		};
		Grid.SetColumn(attachImage, 3);
		attachImage.SetBinding(VisualElement.IsVisibleProperty, "HaveAttach");
		headerGrid.Children.Add(attachImage);
		detailsGrid.Children.Add(headerGrid);

		var amountGrid = new Grid
		{
			VerticalOptions = LayoutOptions.Center,
			ColumnDefinitions =
			{
				new ColumnDefinition { Width = GridLength.Star },
				new ColumnDefinition { Width = GridLength.Auto },
			},
		};
		Grid.SetRow(amountGrid, 1);
		Grid.SetColumn(amountGrid, 0);

		var amountLabel = new Label
		{
			FontSize = 13,
			FontAttributes = FontAttributes.Bold,
			TextColor = Color.FromHex("#00509F"),
			HorizontalOptions = LayoutOptions.End,
			Margin = new Thickness(0, 0, -4, 0),
		};
		amountLabel.SetBinding(Label.TextProperty, "Tot_Amount");
		Grid.SetColumn(amountLabel, 0);
		amountGrid.Children.Add(amountLabel);

		var symbolLabel = new Label
		{
			FontSize = 13,
			FontAttributes = FontAttributes.Bold,
			TextColor = Color.FromHex("#00509F"),
		};
		symbolLabel.SetBinding(Label.TextProperty, "Symbol");
		Grid.SetColumn(symbolLabel, 1);
		amountGrid.Children.Add(symbolLabel);
		detailsGrid.Children.Add(amountGrid);

		var paymentImage = new Image
		{
			WidthRequest = 15,
			HeightRequest = 15,
		};
		paymentImage.SetBinding(Image.SourceProperty, "PaymentImage");
		Grid.SetRow(paymentImage, 1);
		Grid.SetColumn(paymentImage, 1);
		detailsGrid.Children.Add(paymentImage);

		itemGrid.Children.Add(detailsGrid);

		// The item grid is wrapped in a StackLayout, and that layout, not the grid, becomes the
		// swipe container's ItemView.
		var itemLayout = new StackLayout();
		itemLayout.Children.Add(itemGrid);

		var swipeContainer = new SwipeContainer { ItemView = itemLayout };

		var swipeItem = new SwipeItem
		{
			FontColor = Color.White,
			FontSize = 15,
		};
		// Caption and colour come from the item, so each expense can show its own action.
		swipeItem.SetBinding(SwipeItem.CaptionProperty, "SwipeText");
		swipeItem.SetBinding(SwipeItemBase.BackgroundColorProperty, "SwipeColor");
		swipeItem.SetBinding(SwipeItemBase.CommandProperty,
			new Binding("SwipeExpense", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(EditReportViewModel))));
		// The path "." passes the whole expense object as the command parameter.
		swipeItem.SetBinding(SwipeItemBase.CommandParameterProperty, ".");
		swipeContainer.EndSwipeItems.Add(swipeItem);

		return swipeContainer;
	}
}
