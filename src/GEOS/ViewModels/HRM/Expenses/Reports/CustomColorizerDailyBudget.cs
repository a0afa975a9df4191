/*
 * Colors chart points against a budget fixed at construction: points above it are red, all others
 * green.
 */
using DevExpress.XamarinForms.Charts;
using Xamarin.Forms;

namespace GEOS.ViewModels.HRM.Expenses.Reports
{
    public class CustomColorizerDailyBudget : ICustomPointColorizer
    {
        private double dynamicBudget;
        public CustomColorizerDailyBudget(int budget)
        {
            dynamicBudget = budget;
        }
        Color ICustomPointColorizer.GetColor(ColoredPointInfo info)
        {
            // The comparison is strict, so with a budget of 100 a value of 100 is green and 100.5
            // is red.
            if (info.Value > dynamicBudget)
            {
                return Color.Red;
            }
            return Color.Green;
        }

        public ILegendItemProvider GetLegendItemProvider()
        {
            return null;
        }
    }
}
