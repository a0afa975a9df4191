/*
 * Builds a popup that shows one leave: its type color, title color, total time and type name, an
 * optional PDF export when the leave has an attachment, and a date or time header assembled in
 * code. All the work happens in the constructor after InitializeComponent. That call must run
 * first, because every named element touched later is created by it. The header inside
 * csDateSection depends on the shape of DateToDisplay and TimeRange. It shows either a weekday
 * with one date or a date range, a time range in 12-hour form, or a single whole date. ClosePopUp
 * removes the popup again.
 */
using System;
using GEOS.Models.HRM.Leaves;
using GEOS.Resources.Reports.HRM;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Pages;

namespace GEOS.Views.HRM.Attendances
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PopUpToWatchAppointment : PopupPage
	{
		public PopUpToWatchAppointment(LeaveToDisplay leaveToDisplay)
		{
			// Creates the named XAML elements (PDFButton, PDFText, csColorBox, csTitle,
			// txtTotalTime, txtType, csDateSection); every later line assumes they already exist.
			InitializeComponent();
			// Visibility is only ever set to true here; without an attachment the two PDF controls
			// keep whatever visibility they were declared with.
			if(leaveToDisplay.HaveAttachment)
            {
				PDFButton.IsVisible = true;
                PDFText.IsVisible = true;
            }
            // The button and the text share one action, calling ExportPDF with this page. Both
            // handlers are attached whether or not the leave has an attachment.
            PDFButton.Clicked += async delegate
            {
                leaveToDisplay.ExportPDF(this);
            };
            // A Label has no Clicked event, so a tap recognizer gives the text the same action as
            // the button.
            PDFText.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async delegate ()
                {   
                    leaveToDisplay.ExportPDF(this);
                })
            });

			// One hex string, TypeColorHTML, drives both the color box and the title text color.
			csColorBox.Color = Color.FromHex(leaveToDisplay.TypeColorHTML);

			csTitle.TextColor = Color.FromHex(leaveToDisplay.TypeColorHTML);

			txtTotalTime.Text = leaveToDisplay.TotalTime;
			txtType.Text = leaveToDisplay.TypeName;

			// A null DateToDisplay hides the whole header and skips every branch below, including
			// the TimeRange one.
			if (leaveToDisplay.DateToDisplay is null)
				csDateSection.IsVisible = false;
			else
            {
				if (leaveToDisplay.DateToDisplay.Contains(","))
				{
					// Split on every comma: parts[0] becomes the small caption of the first column
					// and parts[1] the main value.
					string[] parts = leaveToDisplay.DateToDisplay.Split(',');

					// A dash in the trimmed second part means a date range. This branch also reads
					// parts[2], so it needs at least two commas. For "a, b-c, d" it builds b over
					// a, then a dash, then c over d.
					if (parts[1].Trim().Contains("-"))
					{
						string[] dates = parts[1].Trim().Split('-');

						// Each column is a two-row auto-height grid: row 0 holds the bold value
						// and row 1 the smaller caption. Children.Add(view, 0, row) takes the
						// column first, then the row.
						Grid grid = new Grid()
						{
							HorizontalOptions = LayoutOptions.FillAndExpand,
							VerticalOptions = LayoutOptions.FillAndExpand,
							RowDefinitions =
							{
								new RowDefinition(){  Height = GridLength.Auto},
								new RowDefinition(){  Height = GridLength.Auto}
							}
						};

						Label label = new Label()
						{
							Text = dates[0],
							TextColor = Color.FromHex("#E66A40"),
							FontSize = 18,
							HorizontalOptions = LayoutOptions.Center,
							VerticalTextAlignment = TextAlignment.Center,
							FontAttributes = FontAttributes.Bold
						};

						grid.Children.Add(label, 0, 0);

						Label week = new Label()
						{
							Text = parts[0],
							TextColor = Color.FromHex("#ACA4AC"),
							FontSize = 16,
							HorizontalOptions = LayoutOptions.Center,
							VerticalTextAlignment = TextAlignment.Center
						};

						grid.Children.Add(week, 0, 1);

						// The order of the Children.Add calls on csDateSection sets the sequence:
						// first column, dash, second column.
						csDateSection.Children.Add(grid);

						Label label2 = new Label()
						{
							Text = "-",
							TextColor = Color.FromHex("#E66A40"),
							FontSize = 18,
							HorizontalOptions = LayoutOptions.CenterAndExpand,
							VerticalTextAlignment = TextAlignment.Center,
							FontAttributes = FontAttributes.Bold
						};

						csDateSection.Children.Add(label2);

						Grid grid2 = new Grid()
						{
							HorizontalOptions = LayoutOptions.FillAndExpand,
							VerticalOptions = LayoutOptions.FillAndExpand,
							RowDefinitions =
							{
								new RowDefinition(){  Height = GridLength.Auto},
								new RowDefinition(){  Height = GridLength.Auto}
							}
						};

						// grid2 is attached before its labels are added; it is the same object, so
						// the labels added afterwards still belong to what is shown.
						csDateSection.Children.Add(grid2);

						Label label3 = new Label()
						{
							Text = dates[1],
							TextColor = Color.FromHex("#E66A40"),
							FontSize = 18,
							HorizontalOptions = LayoutOptions.Center,
							VerticalTextAlignment = TextAlignment.Center,
							FontAttributes = FontAttributes.Bold
						};

						grid2.Children.Add(label3, 0, 0);

						Label week2 = new Label()
						{
							Text = parts[2],
							TextColor = Color.FromHex("#ACA4AC"),
							FontSize = 16,
							HorizontalOptions = LayoutOptions.Center,
							VerticalTextAlignment = TextAlignment.Center
						};

						grid2.Children.Add(week2, 0, 1);
					}
					else
					{
						// With a comma but no dash, only one column is built, parts[1] over
						// parts[0]; anything after a second comma is not shown.
						Grid grid = new Grid()
						{
							HorizontalOptions = LayoutOptions.FillAndExpand,
							VerticalOptions = LayoutOptions.FillAndExpand,
							RowDefinitions =
							{
								new RowDefinition(){  Height = GridLength.Auto},
								new RowDefinition(){  Height = GridLength.Auto}
							}
						};

						Label label = new Label()
						{
							Text = parts[1],
							TextColor = Color.FromHex("#E66A40"),
							FontSize = 18,
							HorizontalOptions = LayoutOptions.Center,
							VerticalTextAlignment = TextAlignment.Center,
							FontAttributes = FontAttributes.Bold
						};

						grid.Children.Add(label, 0, 0);

						Label week = new Label()
						{
							Text = parts[0],
							TextColor = Color.FromHex("#ACA4AC"),
							FontSize = 16,
							HorizontalOptions = LayoutOptions.Center,
							VerticalTextAlignment = TextAlignment.Center
						};

						grid.Children.Add(week, 0, 1);

						csDateSection.Children.Add(grid);
					}
				}
				else
				{
					// Without a comma the header comes from TimeRange rather than DateToDisplay.
					// DateToDisplay is used again only if TimeRange has no dash.
					if (leaveToDisplay.TimeRange.Contains("-"))
					{
						// parts[0] is the start and parts[1] the end. Each is split on ':' and
						// only the first two fields are used, so a seconds field would be dropped.
						string[] parts = leaveToDisplay.TimeRange.Split('-');

						string[] hours = parts[0].Split(':');

						// Hours of 12 and above are shown as PM. For example, "14:30" has 14 > 12,
						// so 14 - 12 = 2, formatted "00", shows as "02:30" PM, while "12:15" stays
						// "12:15" PM. int.Parse throws on a non-numeric hour.
						if (int.Parse(hours[0]) > 11)
						{
							Grid grid = new Grid()
							{
								HorizontalOptions = LayoutOptions.FillAndExpand,
								VerticalOptions = LayoutOptions.FillAndExpand,
								RowDefinitions =
							{
								new RowDefinition(){  Height = GridLength.Auto},
								new RowDefinition(){  Height = GridLength.Auto}
							}
							};


							Label label = new Label()
							{
								Text = int.Parse(hours[0]) > 12 ? (int.Parse(hours[0]) - 12).ToString("00") + ":" + hours[1] : hours[0] + ":" + hours[1],
								TextColor = Color.FromHex("#E66A40"),
								FontSize = 18,
								HorizontalOptions = LayoutOptions.Center,
								VerticalTextAlignment = TextAlignment.Center,
								VerticalOptions = LayoutOptions.End,
								FontAttributes = FontAttributes.Bold
							};

							grid.Children.Add(label, 0, 0);

							Label week = new Label()
							{
								Text = "PM",
								TextColor = Color.FromHex("#ACA4AC"),
								FontSize = 14,
								HorizontalOptions = LayoutOptions.Center,
								VerticalTextAlignment = TextAlignment.Center,
								VerticalOptions = LayoutOptions.Start,
							};

							grid.Children.Add(week, 0, 1);

							csDateSection.Children.Add(grid);
						}
						else
						{
							// Hours 0 to 11 are shown as AM, with hour 0 displayed as 12. So
							// "00:45" becomes "12:45" AM, and "09:05" stays "09:05" AM. The hour
							// text is kept as written here, so "9:05" stays unpadded, unlike the
							// PM path, which pads.
							Grid grid = new Grid()
							{
								HorizontalOptions = LayoutOptions.FillAndExpand,
								VerticalOptions = LayoutOptions.FillAndExpand,
								RowDefinitions =
							{
								new RowDefinition(){  Height = GridLength.Auto},
								new RowDefinition(){  Height = GridLength.Auto}
							}
							};

							Label label = new Label()
							{
								Text = int.Parse(hours[0]) > 0 ? hours[0] + ":" + hours[1] : "12:" + hours[1],
								TextColor = Color.FromHex("#E66A40"),
								FontSize = 18,
								HorizontalOptions = LayoutOptions.Center,
								VerticalTextAlignment = TextAlignment.Center,
								VerticalOptions = LayoutOptions.End,
								FontAttributes = FontAttributes.Bold,

							};

							grid.Children.Add(label, 0, 0);

							Label week = new Label()
							{
								Text = "AM",
								TextColor = Color.FromHex("#ACA4AC"),
								FontSize = 14,
								HorizontalOptions = LayoutOptions.Center,
								VerticalTextAlignment = TextAlignment.Center,
								VerticalOptions = LayoutOptions.Start,
							};

							grid.Children.Add(week, 0, 1);

							csDateSection.Children.Add(grid);
						}

						// The dash column separating start and end is added between the two time
						// grids.
						Label label2 = new Label()
						{
							Text = "-",
							TextColor = Color.FromHex("#E66A40"),
							FontSize = 18,
							HorizontalOptions = LayoutOptions.CenterAndExpand,
							VerticalTextAlignment = TextAlignment.Center,
							FontAttributes = FontAttributes.Bold
						};

						csDateSection.Children.Add(label2);

						// The end time goes through the same 12-hour conversion as the start, with
						// its own PM and AM branches.
						string[] hours2 = parts[1].Split(':');

						if (int.Parse(hours2[0]) > 11)
						{
							Grid grid2 = new Grid()
							{
								HorizontalOptions = LayoutOptions.FillAndExpand,
								VerticalOptions = LayoutOptions.FillAndExpand,
								RowDefinitions =
							{
								new RowDefinition(){  Height = GridLength.Auto},
								new RowDefinition(){  Height = GridLength.Auto}
							}
							};

							csDateSection.Children.Add(grid2);

							Label label3 = new Label()
							{
								Text = int.Parse(hours2[0]) > 12 ? (int.Parse(hours2[0]) - 12).ToString("00") + ":" + hours2[1] : hours2[0] + ":" + hours2[1],
								TextColor = Color.FromHex("#E66A40"),
								FontSize = 18,
								HorizontalOptions = LayoutOptions.Center,
								VerticalTextAlignment = TextAlignment.Center,
								VerticalOptions = LayoutOptions.End,
								FontAttributes = FontAttributes.Bold
							};

							grid2.Children.Add(label3, 0, 0);

							Label week2 = new Label()
							{
								Text = "PM",
								TextColor = Color.FromHex("#ACA4AC"),
								FontSize = 14,
								HorizontalOptions = LayoutOptions.Center,
								VerticalTextAlignment = TextAlignment.Center,
								VerticalOptions = LayoutOptions.Start,
							};

							grid2.Children.Add(week2, 0, 1);
						}
						else
						{
							Grid grid2 = new Grid()
							{
								HorizontalOptions = LayoutOptions.FillAndExpand,
								VerticalOptions = LayoutOptions.FillAndExpand,
								RowDefinitions =
							{
								new RowDefinition(){  Height = GridLength.Auto},
								new RowDefinition(){  Height = GridLength.Auto}
							}
							};

							csDateSection.Children.Add(grid2);

							Label label3 = new Label()
							{
								Text = int.Parse(hours2[0]) > 0 ? hours2[0] + ":" + hours2[1] : "12:" + hours2[1],
								TextColor = Color.FromHex("#E66A40"),
								FontSize = 18,
								HorizontalOptions = LayoutOptions.Center,
								VerticalTextAlignment = TextAlignment.Center,
								VerticalOptions = LayoutOptions.End,
								FontAttributes = FontAttributes.Bold

							};

							grid2.Children.Add(label3, 0, 0);

							Label week2 = new Label()
							{
								Text = "AM",
								TextColor = Color.FromHex("#ACA4AC"),
								FontSize = 14,
								HorizontalOptions = LayoutOptions.Center,
								VerticalTextAlignment = TextAlignment.Center,
								VerticalOptions = LayoutOptions.Start,
							};

							grid2.Children.Add(week2, 0, 1);
						}
					}
					else
					{
						// No comma and no dash: DateToDisplay is shown whole in the bold row, and
						// ToDefaultcionary applied to the same string fills the caption row.
						Grid grid = new Grid()
						{
							HorizontalOptions = LayoutOptions.FillAndExpand,
							VerticalOptions = LayoutOptions.FillAndExpand,
							RowDefinitions =
							{
								new RowDefinition(){  Height = GridLength.Auto},
								new RowDefinition(){  Height = GridLength.Auto}
							}
						};

						Label date = new Label()
						{
							Text = leaveToDisplay.DateToDisplay,
							TextColor = Color.FromHex("#E66A40"),
							FontSize = 18,
							HorizontalOptions = LayoutOptions.Center,
							VerticalTextAlignment = TextAlignment.Center,
							FontAttributes = FontAttributes.Bold
						};

						grid.Children.Add(date, 0, 0);

						Label dayOfTheWeek = new Label()
						{
							Text = leaveToDisplay.DateToDisplay.ToDefaultcionary(),
							TextColor = Color.FromHex("#ACA4AC"),
							FontSize = 16,
							HorizontalOptions = LayoutOptions.Center,
							VerticalTextAlignment = TextAlignment.Center
						};

						grid.Children.Add(dayOfTheWeek, 0, 1);

						csDateSection.Children.Add(grid);
					}
				}

			}

		}

		/// <summary>
		/// Pops the topmost popup through the Rg.Plugins.Popup navigation extension. The (sender,
		/// EventArgs) signature lets it be used as an event handler.
		/// </summary>
		async void ClosePopUp(object sender, EventArgs e)
        {
			await Navigation.PopPopupAsync();
        }

    }
}
