/*
 * Shows a job's attachments as a compiled XAML view whose bindings run against a view model built
 * from the attachment list and the job details.
 */
using System.Collections.Generic;
using GEOS.Models;
using GEOS.ViewModels.TSM.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.TSM.Services.DrawerViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_Job_Attachments : ContentView
    {
        private View_Attachments_ViewModel _vm;

        public View_Job_Attachments(List<Attachment> attachments, int year, string code, string partNumber,string plant, int idOT)
        {
            InitializeComponent();
            // The same view model instance is kept in _vm and used as the binding context.
            this.BindingContext = _vm = new View_Attachments_ViewModel(attachments, year, code, partNumber, plant, idOT);
        }
    }
}
