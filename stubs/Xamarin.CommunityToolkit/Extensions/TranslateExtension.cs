// Stand-in for Xamarin.CommunityToolkit (not served here): the Translate markup extension.
// `{xct:Translate Key}` (or `<xct:Translate Text="Key"/>`, or `new TranslateExtension { Text = key }`
// from code, with a null service provider) gives a one-way binding to
// LocalizationResourceManager.Current["Key"], so the text follows the culture chosen at run time.
using System;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Xamarin.CommunityToolkit.Extensions
{
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension<BindingBase>
    {
        /// <summary>The resource key.</summary>
        public string Text { get; set; }

        /// <summary>An optional format for the text, such as "{0}:".</summary>
        public string StringFormat { get; set; }

        /// <summary>The service provider is not needed, so callers may pass null.</summary>
        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            return new Binding
            {
                Mode = BindingMode.OneWay,
                Path = $"[{Text}]",
                Source = LocalizationResourceManager.Current,
                StringFormat = StringFormat
            };
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
