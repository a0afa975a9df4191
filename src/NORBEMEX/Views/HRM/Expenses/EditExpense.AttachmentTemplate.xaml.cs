/*
 * Builds the data template that shows each expense attachment as a vertical stack of a preview
 * image, its type and legend texts, a PDF marker and a button, all bound to the attachment item's
 * properties.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DevExpress.XamarinForms.Editors;
using NORBEMEX.Controls;
using NORBEMEX.Models;
using NORBEMEX.Utilities;
using NORBEMEX.Views;
using System.Net.Http;
using Newtonsoft.Json;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Plugin.XamarinFormsSaveOpenPDFPackage;
using System.Web.Services;
using NORBEMEX.ViewModels;

namespace NORBEMEX.Views.HRM.Expenses
{
    public partial class EditExpense : ContentPage
    {
        // Template used to show one attachment of the expense.
        internal DataTemplate CreateAttachmentTemplate()
        {
            // The factory runs once for each rendered item, so each one gets new views whose
            // bindings resolve against that item.
            return new DataTemplate(() =>
            {
                var preview = new Image { Aspect = Aspect.AspectFit, HeightRequest = 80 };
                preview.SetBinding(Image.SourceProperty, nameof(AttachmentITEM.ImageSource));

                var typeLabel = new Label();
                typeLabel.SetBinding(Label.TextProperty, nameof(AttachmentITEM.TypeString));

                var legendLabel = new Label();
                legendLabel.SetBinding(Label.TextProperty, nameof(AttachmentITEM.FileLegend));

                var pdfLabel = new Label { Text = "PDF" };
                // Visibility follows IsPDF, so the marker appears only for items whose IsPDF is
                // true.
                pdfLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(AttachmentITEM.IsPDF));

                var tap = new TapGestureRecognizer();
                // The binding path "." passes the whole attachment item, not one of its
                // properties, as the command parameter.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

                var selectButton = new Button { Text = "..." };
                selectButton.SetBinding(Button.CommandParameterProperty, ".");

                var layout = new StackLayout
                {
                    Children = { preview, typeLabel, legendLabel, pdfLabel, selectButton }
                };
                // The recognizer sits on the whole stack, so tapping the item carries the same
                // item parameter as the button.
                layout.GestureRecognizers.Add(tap);
                return layout;
            });
        }
    }
}
