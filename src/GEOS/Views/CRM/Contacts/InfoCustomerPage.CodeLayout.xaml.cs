/*
 * Builds the customer contact page entirely in code, with no markup. Every element reads its value
 * from the page's BindingContext through string property paths. Most paths go through Customer; a
 * few flags such as VisiblePhoto, VisiblePhone and IsImpersonate switch parts of the layout on or
 * off. Tapping the phone or email rows runs commands on that same context.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using GEOS.Services;
using GEOS.ViewModels.CRM.Contacts;

namespace GEOS.Views.CRM.Contacts
{
    public partial class InfoCustomerPage : ContentPage
    {
        /// <summary>
        /// Creates the view tree and assigns it to Content. Because bindings are looked up by name,
        /// renaming a context property leaves the matching element at its default value instead of
        /// failing the build.
        /// </summary>
        private void InitializeLayout()
        {
            // The impersonation label is added to rootLayout, not mainLayout, so it can still show
            // when IsVisible hides all the customer details.
            var impersonateLabel = new Label();
            impersonateLabel.SetBinding(IsVisibleProperty, "IsImpersonate");
            impersonateLabel.SetBinding(Label.TextProperty, "ImpersonateUser");

            var mainLayout = new StackLayout();
            // This one binding hides or shows every customer element at once, because they are all
            // children of mainLayout.
            mainLayout.SetBinding(IsVisibleProperty, "IsVisible");

            var initialsLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            var noPhotoFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.Center,
                Content = initialsLabel
            };
            // The initials frame and the photo image use two separate flags, VisibleNoPhoto and
            // VisiblePhoto. Nothing here keeps them exclusive, so both or neither can appear,
            // depending on the context.
            noPhotoFrame.SetBinding(IsVisibleProperty, "VisibleNoPhoto");
            initialsLabel.SetBinding(Label.TextProperty, "Customer.NameAbbreviation");

            var photoImage = new Image { HorizontalOptions = LayoutOptions.Center };
            photoImage.SetBinding(IsVisibleProperty, "VisiblePhoto");
            photoImage.SetBinding(Image.SourceProperty, "CustomerPhoto");

            var nameLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
            nameLabel.SetBinding(Label.TextProperty, "Customer.Name");

            var jobTitleLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
            jobTitleLabel.SetBinding(Label.TextProperty, "Customer.JobTitle");

            var phoneLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            phoneLayout.SetBinding(IsVisibleProperty, "VisiblePhone");
            // FillAndExpand gives the number the spare width, which pushes the Copy label to the
            // end of the row.
            var phoneLabel = new Label { HorizontalOptions = LayoutOptions.FillAndExpand };
            phoneLabel.SetBinding(Label.TextProperty, "Customer.PhoneNumber");
            var copyPhoneTap = new TapGestureRecognizer();
            // The parameter is bound to the same path as the displayed number, so CopyNumber
            // receives the phone string that the user sees.
            copyPhoneTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Customer.PhoneNumber");
            copyPhoneTap.SetBinding(TapGestureRecognizer.CommandProperty, "CopyNumber");
            var copyPhoneLabel = new Label { Text = "Copy" };
            copyPhoneLabel.GestureRecognizers.Add(copyPhoneTap);
            phoneLayout.Children.Add(phoneLabel);
            phoneLayout.Children.Add(copyPhoneLabel);

            var emailLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            emailLayout.SetBinding(IsVisibleProperty, "VisibleEmail");
            var emailLabel = new Label { HorizontalOptions = LayoutOptions.FillAndExpand };
            emailLabel.SetBinding(Label.TextProperty, "Customer.Email");
            var emailTap = new TapGestureRecognizer();
            // Tapping the address text itself runs EmailTapped, which is separate from the Copy
            // label beside it.
            emailTap.SetBinding(TapGestureRecognizer.CommandProperty, "EmailTapped");
            emailLabel.GestureRecognizers.Add(emailTap);
            // Unlike the phone row, no CommandParameter is bound here, so CopyEmail runs with a
            // null parameter.
            var copyEmailTap = new TapGestureRecognizer();
            copyEmailTap.SetBinding(TapGestureRecognizer.CommandProperty, "CopyEmail");
            var copyEmailLabel = new Label { Text = "Copy" };
            copyEmailLabel.GestureRecognizers.Add(copyEmailTap);
            emailLayout.Children.Add(emailLabel);
            emailLayout.Children.Add(copyEmailLabel);

            var influenceLabel = new Label();
            influenceLabel.SetBinding(Label.TextProperty, "Customer.InfluenceLevel");

            var competitorAffinityLabel = new Label();
            competitorAffinityLabel.SetBinding(Label.TextProperty, "Customer.CompetitorAffinity");

            var affinityImage = new Image();
            affinityImage.SetBinding(Image.SourceProperty, "Customer.ImageAffinity");

            var ownAffinityLabel = new Label();
            ownAffinityLabel.SetBinding(Label.TextProperty, "Customer.TELTAREXAffinity");

            // The order of these additions is the top-to-bottom display order.
            mainLayout.Children.Add(noPhotoFrame);
            mainLayout.Children.Add(photoImage);
            mainLayout.Children.Add(nameLabel);
            mainLayout.Children.Add(jobTitleLabel);
            mainLayout.Children.Add(phoneLayout);
            mainLayout.Children.Add(emailLayout);
            mainLayout.Children.Add(influenceLabel);
            mainLayout.Children.Add(competitorAffinityLabel);
            mainLayout.Children.Add(affinityImage);
            mainLayout.Children.Add(ownAffinityLabel);

            var rootLayout = new StackLayout();
            rootLayout.Children.Add(impersonateLabel);
            rootLayout.Children.Add(mainLayout);

            // The ScrollView lets the whole column scroll when it is taller than the screen.
            Content = new ScrollView { Content = rootLayout };
        }
    }
}
