using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GEOS.Models.PCM
{
    /// <summary>
    /// A sales category with up to two levels of subcategories. The fields after SubCategories are
    /// set by the app; IsExpanded and ArrowSource notify, because a tap toggles them on a shown row.
    /// </summary>
    public class CategorySales : INotifyPropertyChanged
    {
        private bool isExpanded;
        private string arrowSource;

        public int Id { get; set; }
        public string Name { get; set; }
        public Dictionary<string, string> NameI18N { get; set; }
        public List<CategorySales> SubCategories { get; set; }

        // Extra
        public string NameToDisplay { get; set; }
        public bool ShowExpandImage { get; set; }
        public bool IsEndPoint { get; set; }
        public bool Have3SubCategory { get; set; }
        public bool IsExpanded
        {
            get => isExpanded;

            set
            {
                if (isExpanded != value)
                {
                    isExpanded = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public string ArrowSource
        {
            get => arrowSource;

            set
            {
                if (arrowSource != value)
                {
                    arrowSource = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
