/*
 * Builds, in code, the row view used for each customer in the customer-selection popup. Each row
 * shows the customer's abbreviation and name, with group and plant below them. Tapping the row, or
 * the group and plant block, calls the popup's CustomerTapped command with that row's customer.
 */
namespace GEOS.Views.HRM.Expenses
{
    using System.ComponentModel;
    using GEOS.Models;
    using Rg.Plugins.Popup.Pages;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class PopUpToSelectCostumer : PopupPage, INotifyPropertyChanged
    {
        /// <summary>
        /// One template per popup instance; the template calls CreateCostumerItem for each row it
        /// creates, so every row gets its own labels and recognizers.
        /// </summary>
        public DataTemplate CostumerItemTemplate { get; } = new DataTemplate(CreateCostumerItem);

        private static View CreateCostumerItem()
        {
            var itemTap = new TapGestureRecognizer();
            // Binding to "." makes the tapped row's own CostumerITEM the command parameter, so
            // the popup's CustomerTapped receives the customer itself.
            itemTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            // FindAncestor resolves the command on the enclosing popup rather than on the row's
            // customer, so it takes effect only once the row sits inside a PopUpToSelectCostumer.
            itemTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("CustomerTapped", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(PopUpToSelectCostumer))));

            var container = new StackLayout
            {
                Padding = new Thickness(10),
            };
            container.GestureRecognizers.Add(itemTap);

            var nameAbbreviationLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
            };
            // nameof keeps these binding paths in step with renames of the CostumerITEM
            // properties.
            nameAbbreviationLabel.SetBinding(Label.TextProperty, nameof(CostumerITEM.NameAbbreviation));

            var nameLabel = new Label();
            nameLabel.SetBinding(Label.TextProperty, nameof(CostumerITEM.Name));

            var groupLabel = new Label();
            groupLabel.SetBinding(Label.TextProperty, nameof(CostumerITEM.Group));

            var plantLabel = new Label();
            plantLabel.SetBinding(Label.TextProperty, nameof(CostumerITEM.Plant));

            // The group and plant block gets its own recognizer, bound the same way, so a tap
            // there also sends the row's customer to CustomerTapped.
            var detailsTap = new TapGestureRecognizer();
            detailsTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            detailsTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("CustomerTapped", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(PopUpToSelectCostumer))));

            var detailsLayout = new StackLayout
            {
                Children =
                {
                    groupLabel,
                    plantLabel,
                },
            };
            detailsLayout.GestureRecognizers.Add(detailsTap);

            // Insertion order sets the vertical order: abbreviation, then name, then the group and
            // plant block.
            container.Children.Add(nameAbbreviationLabel);
            container.Children.Add(nameLabel);
            container.Children.Add(detailsLayout);

            return container;
        }
    }
}
