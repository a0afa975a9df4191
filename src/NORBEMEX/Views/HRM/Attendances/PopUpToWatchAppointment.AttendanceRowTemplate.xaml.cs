/*
 * Builds, in code, the visual layout for one attendance row in the appointment popup: a coloured
 * circle with an icon, the type name, the date, check-in and check-out times, total hours and a
 * thin separator. Every data-driven view gets a path binding through WithBinding, so all values
 * come from the BindingContext given to the returned grid. The outer grid has three rows: two
 * 20-unit text rows and a 5-unit row for the separator.
 */
using Rg.Plugins.Popup.Extensions;
using NORBEMEX.Models;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using NORBEMEX.ViewModels.HRM.Attendances;
using NORBEMEX.Models.HRM.Attendances;

namespace NORBEMEX.Views.HRM.Attendances
{
    public partial class PopUpToWatchAppointment : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Sets a binding and returns the same object, so a bound view can be written inline inside
        /// the collection initializers below.
        /// </summary>
        private static T WithBinding<T>(T target, BindableProperty property, string path) where T : BindableObject
        {
            target.SetBinding(property, path);
            return target;
        }

        /// <summary>
        /// Each call creates a new grid and a new set of child views, so the result can serve as a
        /// fresh row.
        /// </summary>
        private Grid defaultTemplate()
        {
            // The negative bottom margin pulls the next element up 5 units; with padding 4 and
            // rows 20+20+5, the row takes about 53 units before that overlap.
            Grid LoadDataTemplate = new Grid()
            {
                Padding = 4,
                Margin = new Thickness(0, 0, 0, -5),
                RowDefinitions =
                {
                    new RowDefinition{Height=20},
                    new RowDefinition{Height=20},
                    new RowDefinition{Height=5}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width=44},
                    new ColumnDefinition{Width=GridLength.Star},
                    new ColumnDefinition{Width=GridLength.Auto},
                },
                Children =
                {
                    {
                        new Grid{
                            // Added at left 0, right 1, top 0, bottom 2, so the circle fills
                            // column 0 across both 20-unit text rows (40 units) and is centred
                            // there. CornerRadius 22 is half of the 44 size, which makes the
                            // BoxView a circle whose colour comes from TypeColor.
                            VerticalOptions=LayoutOptions.Center,
                            HeightRequest=44,
                            WidthRequest=44,
                            Children=
                            {
                                WithBinding(new BoxView{CornerRadius=22}, BoxView.BackgroundColorProperty,"TypeColor"),
                                // icon
                                new Image{Source="hrm_attendance.png",HeightRequest=38,WidthRequest=38,VerticalOptions=LayoutOptions.Center,HorizontalOptions=LayoutOptions.Center},
                            }
                        }, 0, 1, 0, 2
                    },
                    {
                        WithBinding(new Label{FontSize=16,TextColor=Color.DimGray,FontAttributes=FontAttributes.Bold,LineBreakMode=LineBreakMode.TailTruncation}, Label.TextProperty,"TypeName"),
                        1, 0
                    },
                    {
                        new Grid{
                            // Placed at column 2, row 0 and aligned to the end, so the date sits
                            // at the right edge opposite the type name. A child added without a
                            // position goes to column 0, row 0.
                            ColumnDefinitions =
                            {
                                new ColumnDefinition{Width=GridLength.Star},
                                new ColumnDefinition{Width=GridLength.Auto},
                            },
                            HorizontalOptions=LayoutOptions.End,
                            Children=
                            {
                                //Date
                                WithBinding(new Label{FontSize=14,TextColor=Color.DimGray,  FontAttributes=FontAttributes.Bold,VerticalOptions=LayoutOptions.Center,Margin=new Thickness(0,0,-5,0) }, Label.TextProperty,"Date"),
                                // điểm GPS
                                { new Image{Source="ic_location.png",HeightRequest=18,Margin=new Thickness(1.5,0,-2.5,0),IsVisible=false}, 1, 0 },
                            }
                        }, 2, 0
                    },
                    {
                        new Grid{
                            // Placed from left 1 to right 3 in row 1, so the times span the star
                            // and auto columns beside the icon. The 7-unit column 2 is left empty
                            // to space the check-in pair from the check-out pair, and the star
                            // column 4 pushes TotalHours to the right.
                            ColumnDefinitions =
                            {
                                new ColumnDefinition{Width=20},
                                new ColumnDefinition{Width=GridLength.Auto},
                                new ColumnDefinition{Width=7},
                                new ColumnDefinition{Width=20},
                                new ColumnDefinition{Width=GridLength.Star},
                                new ColumnDefinition{Width=GridLength.Auto},
                            },
                            ColumnSpacing=1,
                            Children=
                            {
                                // check in
                                { new Image{Source="ic_attIn.png"}, 0, 0 },
                                { WithBinding(new Label{TextColor=Color.DimGray, FontSize=15,VerticalOptions=LayoutOptions.Center}, Label.TextProperty,"TimeCheckIn"), 1, 0 },

                                // check out
                                { new Image{Source="ic_attOut.png"}, 3, 0 },
                                { WithBinding(new Label{TextColor=Color.DimGray, FontSize=15,VerticalOptions=LayoutOptions.Center}, Label.TextProperty,"TimeCheckOut"), 4, 0 },
                                { WithBinding(new Label{TextColor=Color.FromRgba(0, 80, 159, 255),FontSize=15,FontAttributes=FontAttributes.Bold,VerticalOptions=LayoutOptions.Center,HorizontalOptions=LayoutOptions.End}, Label.TextProperty,"TotalHours"), 5, 0 }

                            }
                        }, 1, 3, 1, 2
                    },
                    // đường phân cách
                    {
                        new BoxView{BackgroundColor=Color.LightGray,CornerRadius=10, HeightRequest=0.75, VerticalOptions=LayoutOptions.EndAndExpand,Margin=new Thickness(-10,0,-10,0)},
                        0, 3, 2, 3
                    }
                }
            };
            // The separator spans all three columns of row 2; its -10 horizontal margin stretches
            // it past the 4-unit padding toward the row edges.
            return LoadDataTemplate;
        }
    }
}
