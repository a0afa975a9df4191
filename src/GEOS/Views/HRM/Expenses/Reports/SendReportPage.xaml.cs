/*
 * Builds the expense report send page entirely in code, with every binding a property path
 * resolved against the page's BindingContext. The main scrolling column holds the impersonation
 * row, the chosen employees, the signature controls, a language picker and the send button. Two
 * dimmed overlays, one for signing and one for picking employees, sit in the same grid cell as
 * that column and are shown or hidden by the view model's PopSignature and PopEmployees flags.
 * Employee rows in both lists send their tap back to a view model command, passing the tapped
 * employee.
 */
using GEOS.Resources;
using GEOS.ViewModels.HRM.Expenses.Reports;
using SignaturePad.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses.Reports
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SendReportPage : ContentPage
	{
		/// <summary>
		/// Kept on the instance rather than as a local, so the pad created in InitializeComponent
		/// stays reachable from the rest of the class.
		/// </summary>
		SignaturePadView signature;

		void InitializeComponent ()
		{
			var impersonateSwitch = new Switch ();
			// TwoWay so that flipping the switch writes IsImpersonate back to the view model, not
			// just reflects it.
			impersonateSwitch.SetBinding (Switch.IsToggledProperty, "IsImpersonate", BindingMode.TwoWay);

			var impersonateUser = new Label { VerticalOptions = LayoutOptions.Center };
			impersonateUser.SetBinding (Label.TextProperty, "ImpersonateUser");

			var showEmployeesTap = new TapGestureRecognizer ();
			showEmployeesTap.SetBinding (TapGestureRecognizer.CommandProperty, "ShowEmployees");

			var impersonateRow = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				Children = { impersonateSwitch, impersonateUser }
			};
			impersonateRow.GestureRecognizers.Add (showEmployeesTap);
			// The row and the send button both bind IsVisible, so one view model flag hides or
			// shows both together.
			impersonateRow.SetBinding (VisualElement.IsVisibleProperty, "IsVisible");

			var employeesToSend = new CollectionView ();
			employeesToSend.SetBinding (ItemsView.ItemsSourceProperty, "EmployeesToSend");
			employeesToSend.ItemTemplate = EmployeeTemplate ("RemoveEmployee");

			var addEmployeeButton = new Button { Text = AppResources.AddEmployee };
			addEmployeeButton.SetBinding (Button.CommandProperty, "ShowEmployees");

			var openSignatureButton = new Button { Text = "Sign" };
			openSignatureButton.SetBinding (Button.CommandProperty, "OpenPopSignature");

			var signatureImage = new Image { HeightRequest = 150 };
			signatureImage.SetBinding (VisualElement.IsVisibleProperty, "HaveSign");
			signatureImage.SetBinding (Image.SourceProperty, "SignatureImage");

			var languagePicker = new Picker { Title = AppResources.Language };
			languagePicker.SetBinding (Picker.ItemsSourceProperty, "SupportedLanguages");
			// The picker shows each language's Name, while SelectedItem carries the whole language
			// object.
			languagePicker.ItemDisplayBinding = new Binding ("Name");
			languagePicker.SetBinding (Picker.SelectedItemProperty, "SelectedLanguage", BindingMode.TwoWay);

			var finishButton = new Button { Text = "Send" };
			finishButton.SetBinding (VisualElement.IsVisibleProperty, "IsVisible");
			finishButton.SetBinding (Button.CommandProperty, "FinishEditReport");

			var mainContent = new ScrollView {
				Content = new StackLayout {
					Padding = new Thickness (10),
					Children = {
						impersonateRow,
						employeesToSend,
						addEmployeeButton,
						openSignatureButton,
						signatureImage,
						languagePicker,
						finishButton
					}
				}
			};

			signature = new SignaturePadView {
				HeightRequest = 250,
				BackgroundColor = Color.White
			};

			var closeSignatureButton = new Button { Text = "OK" };
			closeSignatureButton.SetBinding (Button.CommandProperty, "ClosePopSignature");
			// OK both runs the ClosePopSignature command and raises the page's Clicked handler.
			closeSignatureButton.Clicked += Button_Clicked;

			// Alpha 0.5 black dims the page underneath while the white panel holds the pad.
			var signaturePopup = new Grid {
				BackgroundColor = Color.FromRgba (0, 0, 0, 0.5),
				Children = {
					new StackLayout {
						BackgroundColor = Color.White,
						Padding = new Thickness (10),
						VerticalOptions = LayoutOptions.Center,
						Children = { signature, closeSignatureButton }
					}
				}
			};
			signaturePopup.SetBinding (VisualElement.IsVisibleProperty, "PopSignature");

			var companyPicker = new Picker ();
			companyPicker.SetBinding (Picker.ItemsSourceProperty, "CompanysList");
			companyPicker.ItemDisplayBinding = new Binding ("Abbreviation");

			var searchBar = new SearchBar { Placeholder = AppResources.SearchName };
			// Search text goes to a code-behind handler instead of a binding.
			searchBar.TextChanged += SearchBar_TextChanged;
			companyPicker.SetBinding (Picker.SelectedItemProperty, "SelectedCompany", BindingMode.TwoWay);

			var employeesToDisplay = new CollectionView ();
			employeesToDisplay.SetBinding (ItemsView.ItemsSourceProperty, "EmployeesToDisplay");
			employeesToDisplay.ItemTemplate = EmployeeTemplate ("AddEmployee");

			var closeEmployeesButton = new Button { Text = "OK" };
			closeEmployeesButton.SetBinding (Button.CommandProperty, "ClosePopEmployees");

			var employeesPopup = new Grid {
				BackgroundColor = Color.FromRgba (0, 0, 0, 0.5),
				Children = {
					new StackLayout {
						BackgroundColor = Color.White,
						Padding = new Thickness (10),
						Margin = new Thickness (20),
						Children = { companyPicker, searchBar, employeesToDisplay, closeEmployeesButton }
					}
				}
			};
			employeesPopup.SetBinding (VisualElement.IsVisibleProperty, "PopEmployees");

			// All three children share one cell and later children draw on top, so each overlay
			// covers the main column, and the employee overlay wins if both flags are true.
			Content = new Grid {
				Children = { mainContent, signaturePopup, employeesPopup }
			};
		}

		// An employee's name; a tap runs the view model's command with the employee.
		static DataTemplate EmployeeTemplate (string command)
		{
			return new DataTemplate (() => {
				var name = new Label ();
				name.SetBinding (Label.TextProperty, "Name");
				var tap = new TapGestureRecognizer ();
				// Inside a list item the BindingContext is the employee, so the command is looked
				// up on the nearest ancestor whose BindingContext is a SendReportViewModel; the
				// "." parameter hands over the tapped employee itself.
				tap.SetBinding (TapGestureRecognizer.CommandProperty, new Binding (command, source: new RelativeBindingSource (RelativeBindingSourceMode.FindAncestorBindingContext, typeof (SendReportViewModel))));
				tap.SetBinding (TapGestureRecognizer.CommandParameterProperty, ".");
				name.GestureRecognizers.Add (tap);
				return name;
			});
		}
	}
}
