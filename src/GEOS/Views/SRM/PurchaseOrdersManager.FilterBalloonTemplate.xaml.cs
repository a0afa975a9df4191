/*
 * Builds, once per page instance, a DataTemplate that draws a filter "balloon": a rounded pill in
 * the Primary color with a text label and a close icon. Each item's ValueToDisplay fills the
 * label. Tapping the icon runs the RemoveFromFilter command, found on the nearest ancestor
 * POManagerViewModel binding context, and passes the item itself as the command parameter.
 */
using GEOS.ViewModels.SRM;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.SRM
{
    /// <summary>
    /// Page used for PurchaseOrdersManager.
    /// </summary>
    public partial class PurchaseOrdersManager : ContentPage
    {
        /// <summary>
        /// Cached template; it stays null until the first LoadDataTemplate call and is reused after
        /// that.
        /// </summary>
        DataTemplate _loadDataTemplate;

        DataTemplate LoadDataTemplate()
        {
            if (_loadDataTemplate == null)
            {
                // This factory runs each time the template is instantiated, so every item gets its
                // own controls.
                _loadDataTemplate = new DataTemplate(() =>
                {
                    var templateRoot = new Grid
                    {
                        Margin = new Thickness (0, 0, 5, 0),
                        ColumnDefinitions = new ColumnDefinitionCollection
                        {
                            new ColumnDefinition { Width = GridLength.Auto },
                            new ColumnDefinition { Width = GridLength.Auto }
                        },
                        RowDefinitions = new RowDefinitionCollection
                        {
                            new RowDefinition { Height = new GridLength(28) }
                        }
                    };

                    // Looks up the page's resources first and falls back to the application-wide
                    // resources.
                    object primary;
                    if (!Resources.TryGetValue("Primary", out primary))
                        Application.Current.Resources.TryGetValue("Primary", out primary);

                    var boxView1 = new BoxView
                    {
                        BackgroundColor = (Color)primary,
                        CornerRadius = new CornerRadius(12)
                    };
                    // Spanning both columns puts the rounded background behind both the label and
                    // the close icon.
                    Grid.SetColumnSpan(boxView1, 2);
                    templateRoot.Children.Add(boxView1);

                    var label1 = new Label
                    {
                        TextColor = Color.White,
                        Margin = new Thickness (12.5, 0, 2.5, 0),
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center
                    };
                    // The label's text comes from the ValueToDisplay property of each item's
                    // binding context.
                    label1.SetBinding(Label.TextProperty, new Binding("ValueToDisplay"));
                    templateRoot.Children.Add(label1);

                    var image1 = new Image
                    {
                        Source = ImageSource.FromFile ("ic_closeWhite.png"),
                        BackgroundColor = Color.Transparent,
                        WidthRequest = 14,
                        HeightRequest = 14,
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness (0, 0, 10, 0)
                    };
                    Grid.SetColumn(image1, 1);
                    image1.SetValue(TouchEffect.PressedOpacityProperty, 0.2);

                    var tapGesture = new TapGestureRecognizer();
                    // Binding to "." passes the item itself, so the command knows which filter
                    // entry to remove.
                    tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                    // The item's own context is the filter entry, so the command is taken from the
                    // first ancestor whose BindingContext is a POManagerViewModel.
                    var relativeSource2 = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(POManagerViewModel));
                    tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("RemoveFromFilter", source: relativeSource2));
                    image1.GestureRecognizers.Add(tapGesture);
                    templateRoot.Children.Add(image1);

                    return templateRoot;
                });
            }
            return _loadDataTemplate;
        }
    }
}
