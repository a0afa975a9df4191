/*
 * Holds an article's display state for the catalogue: the main image, an inactive flag, the
 * reference, the translated name and the price text. Each is a property backed by a private field.
 */
using System;
using Diacritics.Extensions;
using NorbemexApi.Dto.Common;
using Xamarin.Forms;

namespace NORBEMEX.Models.PCM
{
    public partial class Article : NotifyModelChanged, IComparable<Article>
    {
        #region Propriétés avec callback

        private ImageSource _mainImageToDisplay;
        public ImageSource MainImageToDisplay
        {
            get { return _mainImageToDisplay; }
            set
            {
                // The setter assigns and calls PropertyHasChanged only when the value differs, so
                // reassigning the same value raises nothing. Every property below follows this
                // pattern.
                if (_mainImageToDisplay != value)
                {
                    _mainImageToDisplay = value;

                    PropertyHasChanged();
                }
            }
        }

        private bool _isNotActive;
        public bool IsNotActive
        {
            get { return _isNotActive; }
            set
            {
                // The catalogue page sets IsNotActive from its strikethrough toggle before sending
                // the article with ChangeArticle.
                if (_isNotActive != value)
                {
                    _isNotActive = value;

                    PropertyHasChanged();
                }
            }
        }

        private string _reference;
        public string Reference
        {
            get { return _reference; }
            set
            {
                // Strings compare by value here, so an equal string from another source raises no
                // notification, but null to "" does.
                if (_reference != value)
                {
                    _reference = value;

                    PropertyHasChanged();
                }
            }
        }

        private string _nameTranslatedToDisplay;
        public string NameTranslatedToDisplay
        {
            get { return _nameTranslatedToDisplay; }
            set
            {
                if (_nameTranslatedToDisplay != value)
                {
                    _nameTranslatedToDisplay = value;

                    PropertyHasChanged();
                }
            }
        }

        private string _priceToDisplay;
        /// <summary>
        /// This is preformatted text, not a number, so nothing here parses or validates it.
        /// </summary>
        public string PriceToDisplay
        {
            get { return _priceToDisplay; }
            set
            {
                if (_priceToDisplay != value)
                {
                    _priceToDisplay = value;

                    PropertyHasChanged();
                }
            }
        }
        #endregion
    }
}
