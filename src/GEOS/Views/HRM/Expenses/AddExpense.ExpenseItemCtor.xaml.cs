/*
 * Builds the constructor-time state of the add-expense page: it copies a supplied expense item
 * into the form, chooses a culture from the saved language setting, and sets the view model as the
 * binding context. A single Editable flag decides which controls are locked, greyed or hidden and
 * whether saving is wired up. The currency template lays out picker rows as an icon plus a code,
 * and DeleteLocation edits the location list shown in ItemsListView. Errors in both methods are
 * caught and shown as toasts rather than propagated.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Acr.UserDialogs;
using GEOS.Models;
using GEOS.Models.HRM;
using GEOS.Services;
using GEOS.SubClasses;
using GEOS.Utils;
using GEOS.Utils.XF_Utils;
using GEOS.ViewModels.HRM.Expenses;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddExpense : ContentPage
	{
		ADUser user;
		ExpenseItem Expense;
		AddExpenseViewModel viewModel;
		CultureInfo Language;

		public CurrencyItem SelectedCurrency { get; set; }
		public ObservableCollection<ExpenseRequestLocation> SelectedLocations { get; set; }
		public List<EmployeeBO> list = new List<EmployeeBO>();

		/// <summary>
		/// Each read of this property builds a new DataTemplate; every row is 33 units high, with a
		/// 50-unit icon column and a star column for the currency code. The code label takes its
		/// font size and colour from dynamic resources, so a change to those resources updates
		/// existing rows.
		/// </summary>
		DataTemplate CurrencyItemTemplate => new DataTemplate(() =>
		{
			var grid = new Grid();
			grid.RowDefinitions.Add(new RowDefinition { Height = 33 });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 50 });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var image = new Image
			{
				WidthRequest = 30,
				HeightRequest = 30,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			image.SetBinding(Image.SourceProperty, nameof(CurrencyItem.Image));
			Grid.SetColumn(image, 0);
			grid.Children.Add(image);

			var code = new Label
			{
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center
			};
			code.SetBinding(Label.TextProperty, nameof(CurrencyItem.Code));
			code.SetDynamicResource(Label.FontSizeProperty, "dropDownItemFontSize");
			code.SetDynamicResource(Label.TextColorProperty, "TextBoxsColor");
			Grid.SetColumn(code, 1);
			grid.Children.Add(code);

			return grid;
		});

		public AddExpense(ExpenseItem expenseItem, bool Editable)
		{
			try
			{
				InitializeComponent();
				Expense = new ExpenseItem();

                // With a null expenseItem, Expense stays a blank item and SelectedCurrency stays
                // null.
                if (expenseItem != null)
                {
					Expense = expenseItem;
					SelectedCurrency = Expense.DocumentCurrency;

					// The code picker is seeded with a one-item list holding the item's own
					// currency, so that currency can be shown as selected.
					CurrencyPickerCode.ItemsSource = new List<CurrencyItem>() { Expense.DocumentCurrency };
					CurrencyPickerCode.SelectedItem = Expense.DocumentCurrency;
				}

				viewModel = new AddExpenseViewModel();
				user = Settings.User;

				// Any other language value leaves Language null.
				if (Settings.Language == "English")
					Language = new CultureInfo("En-us");
				else if (Settings.Language == "Arabic")
					Language = new CultureInfo("Ar-eg");
				else if (Settings.Language == "German")
					Language = new CultureInfo("De-de");
				else if (Settings.Language == "French")
					Language = new CultureInfo("Fr-fr");

				BindingContext = viewModel = new AddExpenseViewModel();

				PageHeader.Title = _localizer["15"];

				// A positive FKEmployee means the item already names an employee; for example, a
				// new item with FKEmployee 0 shows the signed-in user's description instead.
				if (Expense.FKEmployee > 0)
					Employee.Text = Expense.EmployeeDescription;
                else
				   Employee.Text = user.UserEmployee_Description;

                if (Editable)
                {
					Employee.IsEnabled = false;
					DocumentDate.IsEnabled = false;
					EmployeeButton.IsVisible = false;

					// The item's date is applied only when one is set; otherwise the picker keeps
					// its default date.
					if (Expense.DocumentDate != null)
					{
						DocumentDate.Date = (DateTime)Expense.DocumentDate;
						DocumentDate.MinimumDate = (DateTime)Expense.DocumentDate;
						DocumentDate.MaximumDate = (DateTime)Expense.DocumentDate;
					}
					DocumentDate.MinimumDate = DateTime.ParseExact("01.01.2020", "dd.MM.yyyy", null);
				}

				// Read-only mode greys out the fields, drops the picker borders, disables both
				// currency pickers and hides the place and destination buttons.
				if (!Editable)
                {
					Employee.TextColor = Color.Gray;
					DocumentDate.TextColor = Color.Gray;
					DocumentDate.HasBorder = false;

					PickupLocation.TextColor = Color.Gray;
					FromDate.TextColor = Color.Gray;
					FromDate.HasBorder = false;
					FromTime.TextColor = Color.Gray;
					FromTime.HasBorder = false;
					ToDate.TextColor = Color.Gray;
					ToDate.HasBorder = false;
					ToTime.TextColor = Color.Gray;
					ToTime.HasBorder = false;
					Destination.TextColor = Color.Gray;

					CurrencyPicker.TextColor = Color.Gray;
					CurrencyPicker.HasBorder = false;
					CurrencyPicker.IsEnabled = false;
					CurrencyPickerCode.TextColor = Color.Gray;
					CurrencyPickerCode.HasBorder = false;
					CurrencyPickerCode.IsEnabled = false;

					EntertainementOption.TextColor = Color.Gray;
					SpecialPlaceOption.TextColor = Color.Gray;
					ExternalOption.TextColor = Color.Gray;

					mPopupCallPlaceButton.IsVisible = false;
					ToLocation_Button.IsVisible = false;
				}

				// These limits run after both mode branches, so they apply to every page, and the
				// document date's upper bound is the current time.
				DocumentDate.MaximumDate = DateTime.Now;
				FromDate.MinimumDate = DateTime.ParseExact("01.01.2020", "dd.MM.yyyy", null);
				ToDate.MinimumDate = DateTime.ParseExact("01.01.2020", "dd.MM.yyyy", null);
				mMinDate = DateTime.ParseExact("2020-01-01", Utils.Constants.SERVER_DATE_FORMAT, null);

				// The save handler is attached only in editable mode, so a read-only page has no
				// visible way to save.
				if (Editable)
				{
					Save_Button.Clicked += Save_Button_Clicked;
				}
				else
					Save_Button.IsVisible = false;
			}
			catch (Exception ex) { UserDialogs.Instance.Toast(ex.Message); }
		}

		void DeleteLocation(ExpenseRequestLocation expenseRequestLocation)
        {
            try
            {
				// At least one location must remain, so removing the last one is refused with a
				// toast.
				if (SelectedLocations.Count == 1)
					UserDialogs.Instance.Toast(_localizer["3250"]);
				else
				{
					SelectedLocations.Remove(expenseRequestLocation);
					// Clearing and then reassigning ItemsSource makes the list view bind to the
					// collection again after the removal.
					ItemsListView.ItemsSource = null;
					ItemsListView.ItemsSource = SelectedLocations;
				}
		    }
		    catch (Exception ex)
		    {
				// Failures are passed to XF_Base64.Sentry_API and also shown as a toast, including
				// the exception raised when SelectedLocations is null.
				XF_Base64.Sentry_API(ex);
				UserDialogs.Instance.Toast(ex.Message);
			}
		}
    }
}
