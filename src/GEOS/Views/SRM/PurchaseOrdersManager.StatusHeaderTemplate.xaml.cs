/*
 * Builds the header view for a status group in the purchase order list: a rounded, shadowless
 * frame holding a centred, bold, white label bound to GroupKey, with a background bound to
 * IsSelected through a converter. The converter is found by key, first in the resources of the
 * elements in parentValues and then in the application resources, so parentValues should be set
 * before LoadDataTemplate runs.
 */
namespace GEOS.Views.SRM {
    /// <summary> Page which lists all Purchase Orders</summary>
    public partial class PurchaseOrdersManager : Xamarin.Forms.ContentPage {

        private sealed partial class StatusHeaderTemplate {

            /// <summary>
            /// Searched in array order, and the first visual element whose resources hold the key
            /// wins. When null, the search goes straight to the application resources.
            /// </summary>
            internal object[] parentValues;

            internal object LoadDataTemplate() {
                Xamarin.Forms.Label groupLabel = new Xamarin.Forms.Label {
                    HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                    VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                    TextColor = Xamarin.Forms.Color.White,
                    FontAttributes = Xamarin.Forms.FontAttributes.Bold
                };
                groupLabel.SetBinding(Xamarin.Forms.Label.TextProperty, new Xamarin.Forms.Binding("GroupKey"));

                Xamarin.Forms.Frame groupFrame = new Xamarin.Forms.Frame {
                    Padding = new Xamarin.Forms.Thickness(10d, 0d, 10d, 0d),
                    Margin = new Xamarin.Forms.Thickness(0d, 8d, 0d, 8d),
                    CornerRadius = 16f,
                    HasShadow = false
                };
                // The converter is resolved once, when the header is built. If none is found, the
                // binding gets a null converter and IsSelected reaches the background property
                // unconverted.
                groupFrame.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty,
                    new Xamarin.Forms.Binding("IsSelected", converter: FindConverter("isSelectedToColorConverter")));
                groupFrame.Content = groupLabel;
                return groupFrame;
            }

            private Xamarin.Forms.IValueConverter FindConverter(string key) {
                if (parentValues != null) {
                    foreach (object parent in parentValues) {
                        if (parent is Xamarin.Forms.VisualElement element && element.Resources != null
                            && element.Resources.TryGetValue(key, out object value)) {
                            // A matching key whose value is not a converter yields null here, and
                            // the application resources are not checked.
                            return value as Xamarin.Forms.IValueConverter;
                        }
                    }
                }
                if (Xamarin.Forms.Application.Current != null && Xamarin.Forms.Application.Current.Resources != null
                    && Xamarin.Forms.Application.Current.Resources.TryGetValue(key, out object appValue)) {
                    return appValue as Xamarin.Forms.IValueConverter;
                }
                return null;
            }
        }

        private sealed partial class OrderListTemplate {
            internal object[] parentValues;
            internal PurchaseOrdersManager root;
        }
    }
}
