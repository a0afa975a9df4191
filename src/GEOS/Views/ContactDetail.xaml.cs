using GEOS.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views
{
    /// <summary>
    /// Classe responsável por exibir informações detalhadas do contato.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactDetail : ContentPage
    {
        /// <summary>
        /// Instância da view model ativa.
        /// </summary>
        ContactDetailViewModel _vm;

        /// <summary>
        /// Inicia nova instância da page.
        /// </summary>
        public ContactDetail()
        {
            InitializeComponent();
            // XAML compiles bindings against ContactDetailViewModel (x:DataType), so the context
            // must be that type; each page instance gets its own new view model.
            BindingContext = _vm = new ContactDetailViewModel();
        }
    }
}
