/*
 * Builds the connector-details section of the MainInfo view in code: a vertical stack of labels, a
 * colour swatch and a gender image, each bound to a path under Module.Connector. The customer
 * reference and TeltarexCode rows respond to taps. Tapping the text runs ConnectorReferenceTapped,
 * and tapping the image beside it runs CopyString, each with that reference as the parameter. No
 * binding sets a source, so every path resolves against the BindingContext the returned view
 * inherits. That context must expose both Module and these commands.
 */
using GEOS.ViewModels.TSM.QRModule;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.TSM.QRModule.TabsContent
{
    public partial class MainInfo : ContentView
    {
        /// <summary>
        /// Each call returns a new, unattached tree, which appears only once the caller places it
        /// in the visual tree.
        /// </summary>
        private View CreateConnectorDetails()
        {
            var customerReferenceLabel = new Label();
            customerReferenceLabel.SetBinding(Label.TextProperty, "Module.Connector.CustomerReference1");
            // Both reference labels take their decorations from the single SCMTextDecoration
            // property, so they always look alike.
            customerReferenceLabel.SetBinding(Label.TextDecorationsProperty, nameof(ModuleTSM_DrawerViewModel.SCMTextDecoration));
            var customerReferenceTap = new TapGestureRecognizer();
            // The parameter is bound to the same path as the label text, so the command receives
            // the current value even if it changes after the view is built.
            customerReferenceTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Module.Connector.CustomerReference1");
            // The command names come from nameof on ModuleTSM_DrawerViewModel, so renaming those
            // members there keeps these binding paths in step.
            customerReferenceTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(ModuleTSM_DrawerViewModel.ConnectorReferenceTapped));
            customerReferenceLabel.GestureRecognizers.Add(customerReferenceTap);

            var copyCustomerReference = new Image();
            var copyCustomerReferenceTap = new TapGestureRecognizer();
            copyCustomerReferenceTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Module.Connector.CustomerReference1");
            // The image next to the label sends the same reference to CopyString instead of
            // ConnectorReferenceTapped.
            copyCustomerReferenceTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(ModuleTSM_DrawerViewModel.CopyString));
            copyCustomerReference.GestureRecognizers.Add(copyCustomerReferenceTap);

            // The TeltarexCode row repeats the customer reference pattern: a tappable label, then
            // a tappable image for CopyString.
            var teltarexCodeLabel = new Label();
            teltarexCodeLabel.SetBinding(Label.TextProperty, "Module.Connector.TeltarexCode");
            teltarexCodeLabel.SetBinding(Label.TextDecorationsProperty, nameof(ModuleTSM_DrawerViewModel.SCMTextDecoration));
            var teltarexCodeTap = new TapGestureRecognizer();
            teltarexCodeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Module.Connector.TeltarexCode");
            teltarexCodeTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(ModuleTSM_DrawerViewModel.ConnectorReferenceTapped));
            teltarexCodeLabel.GestureRecognizers.Add(teltarexCodeTap);

            var copyTeltarexCode = new Image();
            var copyTeltarexCodeTap = new TapGestureRecognizer();
            copyTeltarexCodeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Module.Connector.TeltarexCode");
            copyTeltarexCodeTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(ModuleTSM_DrawerViewModel.CopyString));
            copyTeltarexCode.GestureRecognizers.Add(copyTeltarexCodeTap);

            // If Family or Subfamily is null, the path cannot resolve and the label keeps its
            // default empty text.
            var familyLabel = new Label();
            familyLabel.SetBinding(Label.TextProperty, "Module.Connector.Family.NameTranslated");

            var subfamilyLabel = new Label();
            subfamilyLabel.SetBinding(Label.TextProperty, "Module.Connector.Subfamily.NameTranslated");

            var sealedLabel = new Label();
            sealedLabel.SetBinding(Label.TextProperty, "Module.Connector.SealedString");

            var cavitiesLabel = new Label();
            cavitiesLabel.SetBinding(Label.TextProperty, "Module.Connector.Cavities");

            var colorBox = new BoxView();
            colorBox.SetBinding(BoxView.ColorProperty, "Module.Connector.Color.HtmlColor");

            var colorNameLabel = new Label();
            colorNameLabel.SetBinding(Label.TextProperty, "Module.Connector.Color.NameTranslated");

            var genderImage = new Image();
            genderImage.SetBinding(Image.SourceProperty, "Module.Connector.Gender.ImagePath");

            // The order of the children sets the top-to-bottom order on screen. The horizontal
            // sub-stacks keep each reference beside its copy image and the swatch beside its
            // colour name.
            return new StackLayout
            {
                Children =
                {
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { customerReferenceLabel, copyCustomerReference } },
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { teltarexCodeLabel, copyTeltarexCode } },
                    familyLabel,
                    subfamilyLabel,
                    sealedLabel,
                    cavitiesLabel,
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { colorBox, colorNameLabel } },
                    genderImage
                }
            };
        }
    }
}
