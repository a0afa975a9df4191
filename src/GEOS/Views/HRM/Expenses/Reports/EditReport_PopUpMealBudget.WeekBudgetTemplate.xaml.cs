/*
 * Builds, in code, the item template for a weekly meal-budget list: each item becomes a grid of
 * four labels for week number, budget, total spent and balance, above a thin gray line. Label text
 * and balance colour come from the item through bindings. Each label's width follows the Width of
 * a matching label on this page.
 */
using GEOS.ViewModels.HRM.Expenses.Reports;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses.Reports
{
    public partial class EditReport_PopUpMealBudget : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// The factory runs once per displayed item, so every item gets its own grid and labels.
        /// </summary>
        private DataTemplate CreateWeekBudgetTemplate()
        {
            return new DataTemplate(() =>
            {
                // The page dictionary wins; otherwise the application dictionary is indexed
                // directly, which throws if the key is missing there too, and the cast fails
                // unless the value is a double.
                double fontSize = Resources.TryGetValue("fontBoxes", out object resource)
                    ? (double)resource
                    : (double)Application.Current.Resources["fontBoxes"];

                // The second row is fixed at one unit high and holds only the separator.
                var grid = new Grid
                {
                    ColumnSpacing = 15,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = new GridLength(1) }
                    }
                };

                var weekNumber = new Label
                {
                    FontSize = fontSize,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(weekNumber, 0);
                weekNumber.SetBinding(Label.TextProperty, "WeekNumber");
                // The width is bound rather than copied, so the cell follows the source label if
                // that label resizes later.
                weekNumber.SetBinding(VisualElement.WidthRequestProperty, new Binding("Width", source: weekNumberLabel));
                grid.Children.Add(weekNumber);

                var weekBudget = new Label
                {
                    FontSize = fontSize,
                    HorizontalTextAlignment = TextAlignment.End
                };
                Grid.SetColumn(weekBudget, 1);
                weekBudget.SetBinding(Label.TextProperty, "WeekBudget_string");
                weekBudget.SetBinding(VisualElement.WidthRequestProperty, new Binding("Width", source: budgetWeekLabel));
                grid.Children.Add(weekBudget);

                var weekTotalExpenses = new Label
                {
                    FontSize = fontSize,
                    HorizontalTextAlignment = TextAlignment.End
                };
                Grid.SetColumn(weekTotalExpenses, 2);
                weekTotalExpenses.SetBinding(Label.TextProperty, "WeekTotalExpenses_string");
                weekTotalExpenses.SetBinding(VisualElement.WidthRequestProperty, new Binding("Width", source: totalSpentWeekLabel));
                grid.Children.Add(weekTotalExpenses);

                var weekBalance = new Label
                {
                    FontSize = fontSize,
                    HorizontalTextAlignment = TextAlignment.End
                };
                Grid.SetColumn(weekBalance, 3);
                weekBalance.SetBinding(Label.TextProperty, "WeekBalance_string");
                weekBalance.SetBinding(VisualElement.WidthRequestProperty, new Binding("Width", source: balanceWeekLabel));
                // Only the balance takes its text colour from the item; the other three labels
                // keep the default colour.
                weekBalance.SetBinding(Label.TextColorProperty, "BalanceColor");
                grid.Children.Add(weekBalance);

                var separator = new BoxView
                {
                    BackgroundColor = Color.LightGray
                };
                // Spanning all four columns in the one-unit row turns the BoxView into a rule
                // under the whole row.
                Grid.SetColumnSpan(separator, 4);
                Grid.SetRow(separator, 1);
                grid.Children.Add(separator);

                return grid;
            });
        }
    }
}
