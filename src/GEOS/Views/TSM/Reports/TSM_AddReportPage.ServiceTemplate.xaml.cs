/*
 * Builds in code the layout for one service item: a three-row, three-column grid with an icon, a
 * name line and a detail line bound to the item, a close icon that starts hidden, and a thin
 * separator. Font size and text color come from FindResource, which checks the elements in
 * parentValues in array order before the application resources. Tapping the close icon passes the
 * bound item to the RemoveService command of an ancestor TSM_AddReportViewModel.
 */
using FFImageLoading.Forms;
using GEOS.ViewModels.TSM.Reports;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.TSM.Reports
{
    public partial class TSM_AddReportPage : ContentPage
    {
        private sealed partial class ServiceItemTemplate
        {
            /// <summary>
            /// Elements searched for resource keys, in order. When null, only application resources
            /// are used.
            /// </summary>
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    Padding = new Thickness(5),
                    Margin = new Thickness(0, 0, 0, -2.5)
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Third row is fixed at 1 unit high and holds only the separator, which spans all
                // three columns.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var iconImage = new CachedImage
                {
                    HeightRequest = 27,
                    WidthRequest = 27,
                    LoadingPlaceholder = "empty.jpg",
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                // Spanning both text rows lets the icon sit centred beside the name and the detail
                // lines.
                Grid.SetRowSpan(iconImage, 2);
                iconImage.SetBinding(CachedImage.SourceProperty, "ImageURL");
                grid.Children.Add(iconImage);

                var nameLabel = new Label
                {
                    FontSize = (double)FindResource("dropDownItemFontSize"),
                    TextColor = (Color)FindResource("TextBoxsColor"),
                    VerticalOptions = LayoutOptions.Center
                };
                nameLabel.SetBinding(Label.TextProperty, "Namel18N");
                Grid.SetColumn(nameLabel, 1);
                grid.Children.Add(nameLabel);

                // The negative top margin pulls the detail text 10 units up toward the name line.
                var detailLabel = new Label
                {
                    FontSize = (double)FindResource("dropDownItemFontSize"),
                    TextColor = Color.DarkGray,
                    Margin = new Thickness(0, -10, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold
                };
                detailLabel.SetBinding(Label.TextProperty, "UtilData");
                Grid.SetColumn(detailLabel, 1);
                Grid.SetRow(detailLabel, 1);
                grid.Children.Add(detailLabel);

                var closeImage = new Image
                {
                    Source = "ic_close",
                    WidthRequest = 25,
                    HeightRequest = 25,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                    IsVisible = false
                };
                Grid.SetColumn(closeImage, 2);
                TouchEffect.SetPressedOpacity(closeImage, 0.4);
                Grid.SetRowSpan(closeImage, 2);

                var removeTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The "." path binds the whole binding context, so the command receives the
                // service item itself rather than one of its properties.
                removeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                // RemoveService is looked up on the first ancestor binding context of type
                // TSM_AddReportViewModel, not on the item, so one view-model command serves every
                // row.
                removeTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("RemoveService",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(TSM_AddReportViewModel))));
                closeImage.GestureRecognizers.Add(removeTap);
                grid.Children.Add(closeImage);

                var separator = new BoxView
                {
                    BackgroundColor = Color.LightGray,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(separator, 2);
                Grid.SetColumnSpan(separator, 3);
                grid.Children.Add(separator);

                return grid;
            }

            /// <summary>
            /// Returns the first match found. A later parent holding the same key is never
            /// consulted.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        // Entries that are not VisualElements, or that lack the key, are skipped.
                        if (parent is VisualElement element
                            && element.Resources != null
                            && element.Resources.TryGetValue(key, out var value))
                        {
                            return value;
                        }
                    }
                }

                // Used only when no parent supplies the key. The dictionary indexer throws if the
                // application resources lack it as well.
                return Application.Current.Resources[key];
            }
        }
    }
}
