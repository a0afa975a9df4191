/*
 * Selectable spare-part row whose selection drives its appearance. Setting IsSelected also sets
 * Opacity and IsEnable, and setting Quantity clears ErrorQuantity, so one set can raise several
 * PropertyChanged events in a fixed order. Opacity stays 0 and IsEnable stays false until
 * IsSelected is first set.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace GEOS.Models.TSM.Orders
{
    public class SparePartsToDisplay : INotifyPropertyChanged
    {
        private bool isSelected;
        private float _opacity;
        private bool _isEnable;
        private int _quantity;
        private bool _errorQuantity;

        public int ID { get; set; }
        public string Reference { get; set; }
        public string Description { get; set; }
        public ImageSource ImageSource { get; set; }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                // IsSelected is announced before Opacity and IsEnable change, so a handler that
                // reacts to it still sees the old appearance values. False gives opacity 0.35 and
                // disabled; true gives 1.0 and enabled.
                NotifyPropertyChanged();

                if (!value)
                {
                    Opacity = 0.35f;
                    IsEnable = false;
                }
                else
                {
                    Opacity = 1.0f;
                    IsEnable = true;
                }
            }
        }

        public float Opacity
        {
            get => _opacity;
            set
            {
                _opacity = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsEnable
        {
            get => _isEnable;
            set
            {
                _isEnable = value;
                NotifyPropertyChanged();
            }
        }

        public int Quantity
        {
            get => _quantity;
            set
            {
                _quantity = value;
                // A new quantity first clears any pending error: setting Quantity to 5 while
                // ErrorQuantity is true raises ErrorQuantity and then Quantity. Nothing here
                // validates the value.
                if (ErrorQuantity)
                {
                    ErrorQuantity = false;
                }
                NotifyPropertyChanged();
            }
        }

        public bool ErrorQuantity
        {
            get => _errorQuantity;
            set
            {
                _errorQuantity = value;
                NotifyPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
