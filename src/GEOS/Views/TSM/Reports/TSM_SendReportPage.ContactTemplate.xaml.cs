/*
 * Builds the visual for one contact row on the send-report page: a rounded coloured box with the
 * contact's image on top, the contact's name, and a close icon. Everything is bound to properties
 * of the row's item, and tapping the close icon runs the page view model's RemoveContact command
 * on that item. Font size and text colour come from resources looked up on the page first, then on
 * the application.
 */
using FFImageLoading.Forms;
using GEOS.ViewModels;
using GEOS.ViewModels.TSM.Reports;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.TSM.Reports
{
    public partial class TSM_SendReportPage : ContentPage
    {

        #region LoadDataTemplate
        /// <summary>
        /// Builds a new view tree on each call. All bindings are relative, so the row shows
        /// whatever item becomes its BindingContext.
        /// </summary>
        private object LoadDataTemplate()
        {
            var closeTap = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            // The row's own context is the contact, so the command is found on the nearest
            // ancestor whose BindingContext is a TSM_SendReportViewModel.
            closeTap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("RemoveContact", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(TSM_SendReportViewModel))));
            // "." passes the whole contact item as the command parameter, so RemoveContact knows
            // which row to drop.
            closeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

            //Main Container color
            var colorBox = new BoxView()
            {
                CornerRadius = new CornerRadius(18)
            };
            // The box and the image share the single 34x34 grid cell, so the image draws over the
            // coloured background. A radius of 18 on a 34-wide box makes it a circle.
            colorBox.SetBinding(BoxView.BackgroundColorProperty, new Binding("BackgroundColor"));

            var image = new CachedImage
            {
                Aspect = Aspect.AspectFit
            };
            image.SetBinding(CachedImage.SourceProperty, new Binding("ImageSource"));

            var nameLabel = new Label
            {
                FontSize = (double)GetStaticResource("dropDownItemFontSize"),
                TextColor = (Color)GetStaticResource("TextBoxsColor"),
                VerticalTextAlignment = TextAlignment.Center
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));

            return new StackLayout
            {
                Margin = new Thickness(5, 10, 10, 0),
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                     new Grid()
                    {
                        //Main container
                        RowDefinitions = { new RowDefinition { Height = 34 } },
                        ColumnDefinitions = { new ColumnDefinition { Width = 34 } },

                        Children =
                        {
                            colorBox,
                            image
                        }
                    },

                       nameLabel,
                        new Image
                        {
                            Source = "ic_shortcut_close",
                            WidthRequest = 25,
                            HeightRequest = 25,
                            HorizontalOptions = LayoutOptions.End,
                            GestureRecognizers =
                            {
                                closeTap
                            }

                        }
                }
            };

        }

        private object GetStaticResource(string key)
        {
            // The page's own dictionary wins. Otherwise the application dictionary's indexer is
            // used, which throws if the key is absent. The callers' casts also throw if the stored
            // value has another type.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
        #endregion LoadDataTemplate

    }

}
