/*
 * Spare-part entry carrying a reference, an article id, a description with translations, and an
 * image. Only Quantity raises PropertyChanged, so changes to it reach bound views, while
 * DescriptionTranslated and ImageSource must be set before binding.
 */
using GEOS.Models.PCM;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace GEOS.Models.TSM.Orders
{
    public class Parts_FindService : INotifyPropertyChanged
    {
        private int _quantity;

        public int Id { get; set; }
        public string Reference { get; set; }
        public int ArticleId { get; set; }
        public string Description { get; set; }
        public Dictionary<string, string> DescriptionI18N { get; set; }
        public string DescriptionTranslated { get; set; }

        public int Quantity
        {
            get => _quantity;
            set
            {
                _quantity = value;
                NotifyPropertyChanged();
            }
        }

        public ImageSource ImageSource { get; set; }
        /// <summary>
        /// Image keeps the article image record, and ImageSource is a separate display value not
        /// derived from it.
        /// </summary>
        public ImageArticle Image { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
