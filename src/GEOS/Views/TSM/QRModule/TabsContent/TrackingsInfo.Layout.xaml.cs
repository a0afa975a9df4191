/*
 * Builds the layout in code. A two-column header holds Summary and Production tabs, whose colors,
 * fonts and tap commands come from bindings. Below it, a scrollable stack holds labels for
 * tracking dates, codes and shipping fields, plus a country flag. Every binding resolves against
 * the inherited binding context. The stack shows only while SummaryTabIsVisible is true.
 */
using DevExpress.XamarinForms.Navigation;
using GEOS.ViewModels.TSM.QRModule;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.TSM.QRModule.TabsContent
{
    public partial class TrackingsInfo : ContentView
    {
        public TrackingsInfo()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            var tabs = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            tabs.Children.Add(CreateTab(
                nameof(ModuleTSM_DrawerViewModel.SummaryTabColor),
                nameof(ModuleTSM_DrawerViewModel.SummaryTabTapped),
                nameof(ModuleTSM_DrawerViewModel.SummaryTextColor),
                nameof(ModuleTSM_DrawerViewModel.SummaryTextFont)), 0, 0);
            tabs.Children.Add(CreateTab(
                nameof(ModuleTSM_DrawerViewModel.ProductionTabColor),
                nameof(ModuleTSM_DrawerViewModel.ProductionTabTapped),
                nameof(ModuleTSM_DrawerViewModel.ProductionTextColor),
                nameof(ModuleTSM_DrawerViewModel.ProductionTextFont)), 1, 0);

            var flag = new Image();
            flag.SetBinding(Image.SourceProperty, "Module.Shipping.Address.Country.Flag");

            var trackings = new StackLayout
            {
                Children =
                {
                    CreateLabel(nameof(ModuleTSM_DrawerViewModel.RFQDate)),
                    CreateLabel(nameof(ModuleTSM_DrawerViewModel.RFQCode)),
                    CreateLabel(nameof(ModuleTSM_DrawerViewModel.QuoteSentDate)),
                    CreateLabel("Module.Order.Code"),
                    CreateLabel(nameof(ModuleTSM_DrawerViewModel.POReceptionDate)),
                    CreateLabel(nameof(ModuleTSM_DrawerViewModel.POReceptionCode)),
                    CreateLabel(nameof(ModuleTSM_DrawerViewModel.ProductionStartDate)),
                    CreateLabel(nameof(ModuleTSM_DrawerViewModel.ProductionEndDate)),
                    CreateLabel("Module.Shipping.DateToDisplay"),
                    CreateLabel("Module.Shipping.Code"),
                    CreateLabel("Module.Shipping.Agency"),
                    CreateLabel("Module.Shipping.TrackingNumber"),
                    CreateLabel("Module.Shipping.Address.Street"),
                    CreateLabel("Module.Shipping.Address.ZipCode_City"),
                    flag
                }
            };
            trackings.SetBinding(IsVisibleProperty, nameof(ModuleTSM_DrawerViewModel.SummaryTabIsVisible));

            Content = new StackLayout
            {
                Children =
                {
                    tabs,
                    new ScrollView { Content = trackings },
                    CreateTrackingsLayout()
                }
            };
        }

        private static View CreateTab(string colorPath, string commandPath, string textColorPath, string fontPath)
        {
            var label = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            label.SetBinding(Label.TextColorProperty, textColorPath);
            label.SetBinding(Label.FontAttributesProperty, fontPath);

            var tab = new ContentView { Content = label };
            // The color is bound on the wrapper, so the whole grid cell shows the tab color, not
            // just the text.
            tab.SetBinding(BackgroundColorProperty, colorPath);

            var tap = new TapGestureRecognizer();
            // Binding the command lets a tap anywhere on the cell run it.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            tab.GestureRecognizers.Add(tap);

            return tab;
        }

        private static Label CreateLabel(string path)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, path);
            return label;
        }
    }
}
