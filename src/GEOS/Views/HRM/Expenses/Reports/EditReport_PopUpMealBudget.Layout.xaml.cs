/*
 * Builds the meal-budget popup's layout in code: a close button, Daily and Weekly tabs, and one
 * section per tab with a bar-and-line chart and summary labels. Values, colours, commands and
 * section visibility are bound by property name to the page's binding context, which decides the
 * section shown.
 */
using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.ViewModels.HRM.Expenses.Reports;
using Charts = DevExpress.XamarinForms.Charts;

namespace GEOS.Views.HRM.Expenses.Reports {
	public partial class EditReport_PopUpMealBudget : Rg.Plugins.Popup.Pages.PopupPage{
		void InitializeComponent() {
			var closeButton = new Button { Text = "X", HorizontalOptions = LayoutOptions.End };
			closeButton.SetBinding(Button.CommandProperty, nameof(EditReportViewModel.ClosePopMealBudget));

			var dailyTab = CreateTab("Daily",
				nameof(EditReportViewModel.DailyTabColor),
				nameof(EditReportViewModel.DailyTabTapped),
				nameof(EditReportViewModel.TextDailyTabColor),
				nameof(EditReportViewModel.DailyTabFont));
			var weeklyTab = CreateTab("Weekly",
				nameof(EditReportViewModel.WeeklyTabColor),
				nameof(EditReportViewModel.WeeklyTabTapped),
				nameof(EditReportViewModel.TextWeeklyTabColor),
				nameof(EditReportViewModel.WeeklyTabFont));

			var tabs = new Grid { ColumnSpacing = 0 };
			tabs.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			tabs.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			tabs.Children.Add(dailyTab, 0, 0);
			tabs.Children.Add(weeklyTab, 1, 0);

			// Daily view
			var dailyBars = new Charts.BarSeries {
				Data = CreateAdapter(nameof(EditReportViewModel.DaysControlBudget), "Date", "TotalExpenses_float")
			};
			dailyBars.SetBinding(Charts.BarSeries.PointColorizerProperty, nameof(EditReportViewModel.ColorizerDailyBudget));
			var dailyBudgetLine = new Charts.LineSeries {
				Data = CreateAdapter(nameof(EditReportViewModel.DaysControlBudget), "Date", "Budget")
			};
			var dailyChart = new Charts.ChartView { HeightRequest = 250 };
			dailyChart.Series.Add(dailyBars);
			dailyChart.Series.Add(dailyBudgetLine);

			dateLabel = new Label { FontAttributes = FontAttributes.Bold };
			budgetLabel = new Label();
			expensesLabel = new Label();
			balanceLabel = new Label();

			var dailySection = new StackLayout {
				Children = {
					dailyChart,
					dateLabel,
					budgetLabel,
					expensesLabel,
					balanceLabel,
					CreateBoundLabel(nameof(EditReportViewModel.Budget_Total), null),
					CreateBoundLabel(nameof(EditReportViewModel.Budget_TotalSpentExpenses), null),
					CreateBoundLabel(nameof(EditReportViewModel.Budget_TotalBalance), nameof(EditReportViewModel.Budget_BalanceColor)),
					CreateBoundLabel(nameof(EditReportViewModel.Budget_ExpensesAverage), nameof(EditReportViewModel.Budget_ExpensesAVGColor))
				}
			};
			dailySection.SetBinding(VisualElement.IsVisibleProperty, nameof(EditReportViewModel.IsDailyTabVisible));

			// Weekly view
			var weeklyBars = new Charts.BarSeries {
				Data = CreateAdapter(nameof(EditReportViewModel.WeeksControlBudget), "WeekNumber", "WeekTotalExpenses_float")
			};
			var averageLine = new Charts.ConstantLine();
			averageLine.SetBinding(Charts.ConstantLine.AxisValueProperty, nameof(EditReportViewModel.WeeksAverageValue));
			var averageLineStyle = new Charts.ConstantLineStyle();
			averageLineStyle.SetBinding(Charts.ConstantLineStyle.StrokeProperty, nameof(EditReportViewModel.Budget_WeeksBalanceColor));
			averageLine.Style = averageLineStyle;
			var weeklyAxisY = new Charts.NumericAxisY();
			weeklyAxisY.ConstantLines.Add(averageLine);
			var weeklyBudgetLine = new Charts.LineSeries {
				Data = CreateAdapter(nameof(EditReportViewModel.WeeksControlBudget), "WeekNumber", "WeekBudget_float")
			};
			var weeklyChart = new Charts.ChartView { HeightRequest = 250, AxisY = weeklyAxisY };
			weeklyChart.Series.Add(weeklyBars);
			weeklyChart.Series.Add(weeklyBudgetLine);

			weekNumberLabel = new Label { FontAttributes = FontAttributes.Bold };
			budgetWeekLabel = new Label();
			totalSpentWeekLabel = new Label();
			balanceWeekLabel = new Label();

			var weeklySection = new StackLayout {
				Children = {
					weeklyChart,
					CreateBoundLabel(nameof(EditReportViewModel.Budget_WeeksAverage), nameof(EditReportViewModel.Budget_WeeksBalanceColor)),
					weekNumberLabel,
					budgetWeekLabel,
					totalSpentWeekLabel,
					balanceWeekLabel,
					CreateBoundLabel(nameof(EditReportViewModel.Budget_WeeksTotal), null),
					CreateBoundLabel(nameof(EditReportViewModel.Budget_TotalSpentWeeks), null)
				}
			};
			weeklySection.SetBinding(VisualElement.IsVisibleProperty, nameof(EditReportViewModel.IsWeeklyTabVisible));

			popup = new Frame {
				CornerRadius = 10,
				Margin = 20,
				VerticalOptions = LayoutOptions.Center,
				Content = new ScrollView {
					Content = new StackLayout {
						Children = { closeButton, tabs, dailySection, weeklySection }
					}
				}
			};
			Content = popup;
		}

		/// <summary>
		/// A tap runs the bound command through a gesture recognizer; background, text colour and
		/// font are bound, so the context sets the selected look.
		/// </summary>
		static Frame CreateTab(string text, string colorPath, string commandPath, string textColorPath, string fontPath) {
			var label = new Label { Text = text, HorizontalTextAlignment = TextAlignment.Center };
			label.SetBinding(Label.TextColorProperty, textColorPath);
			label.SetBinding(Label.FontAttributesProperty, fontPath);
			var tab = new Frame { Content = label, Padding = 8, HasShadow = false };
			tab.SetBinding(VisualElement.BackgroundColorProperty, colorPath);
			var tap = new TapGestureRecognizer();
			tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
			tab.GestureRecognizers.Add(tap);
			return tab;
		}

		/// <summary>
		/// Example: DaysControlBudget, "Date", "Budget" plots each item's Budget against its Date.
		/// </summary>
		static Charts.SeriesDataAdapter CreateAdapter(string sourcePath, string argumentMember, string valueMember) {
			var adapter = new Charts.SeriesDataAdapter { ArgumentDataMember = argumentMember };
			adapter.ValueDataMembers.Add(new Charts.ValueDataMember { Type = Charts.ValueType.Value, Member = valueMember });
			adapter.SetBinding(Charts.SeriesDataAdapter.DataSourceProperty, sourcePath);
			return adapter;
		}

		static Label CreateBoundLabel(string textPath, string colorPath) {
			var label = new Label();
			label.SetBinding(Label.TextProperty, textPath);
			// Null keeps the default text colour.
			if (colorPath != null)
				label.SetBinding(Label.TextColorProperty, colorPath);
			return label;
		}
    }
}
