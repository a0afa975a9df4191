/*
 * Builds a DataTemplate that shows a holiday as a vertical stack: its name, then a row with the
 * holiday type's image, the type's name and the same image again, then a row with start and end
 * times. Each view binds by path to the item's BindingContext, so one template serves every item.
 */
using GEOS.Models;
using GEOS.ViewModels.HRM.Attendances;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Attendances
{
    public partial class PopUpToWatchAppointment : PopupPage
    {
        private static DataTemplate CreateHolidayTemplate()
        {
            // The factory lambda runs each time the template is realized, so every item gets its
            // own fresh views.
            return new DataTemplate(() =>
            {
                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, nameof(Holiday.Name));

                var typeIcon = new Image();
                // The dotted path reaches through the item's HolidayType property to its image.
                typeIcon.SetBinding(Image.SourceProperty, "HolidayType.ImagePath");

                var typeNameLabel = new Label();
                typeNameLabel.SetBinding(Label.TextProperty, "HolidayType.Namel18N");

                var typeImage = new Image();
                typeImage.SetBinding(Image.SourceProperty, "HolidayType.ImagePath");

                var startTimeLabel = new Label();
                // No converter or StringFormat is set, so the labels show each time in its default
                // string form.
                startTimeLabel.SetBinding(Label.TextProperty, nameof(Holiday.StartTime));

                var endTimeLabel = new Label();
                endTimeLabel.SetBinding(Label.TextProperty, nameof(Holiday.EndTime));

                return new StackLayout
                {
                    Children =
                    {
                        nameLabel,
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children = { typeIcon, typeNameLabel, typeImage }
                        },
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children = { startTimeLabel, endTimeLabel }
                        }
                    }
                };
            });
        }
    }
}
