using Microsoft.AppCenter.Analytics;
using System;
using Xamarin.Forms;

namespace GEOS.Models
{
    /// <summary>
    /// Request body for posting a new comment; the lower-case names are kept because they become
    /// the JSON field names.
    /// </summary>
    public class CommentBodyToPost
    {
        public int user_id { get; set; }
        public string datetime { get; set; }
        public string comment { get; set; }

    }
    /// <summary>
    /// Request body for editing a comment; it carries who changed it and when, with the date sent
    /// as a string.
    /// </summary>
    public class CommentModelToPUT
    {
        public string Comment { get; set; }
        public string ModificationDate { get; set; }
        public int ModifierId { get; set; }
    }
    /// <summary>
    /// A comment as shown on screen; only Date, DateToDisplay and Comment raise PropertyChanged, so
    /// changes to the other properties do not refresh a bound view.
    /// </summary>
    public class CommentToDisplay : System.ComponentModel.INotifyPropertyChanged
    {
        // This event is essential for the INotifyPropertyChanged interface
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        // This method is called by the Set accessor of each property
        // The CallerMemberName attribute that is applied to the optional propertyName
        // parameter causes the property name of the caller to be substituted as an argument.
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public int CommentID { get; set; }
        public int CreatorID { get; set; }
        public ImageSource CreatorPhoto { get; set; }
        public string CreatorName { get; set; }
        private string _date;
        public string Date { get { return _date; } set { _date = value; NotifyPropertyChanged(); } }
        private string _DateToDisplay;
        /// <summary>
        /// Kept apart from Date so the raw value and the text the user sees can be set on their
        /// own.
        /// </summary>
        public string DateToDisplay
        {
            get
            {
                return _DateToDisplay;
            }
            set
            {
                _DateToDisplay = value;
                NotifyPropertyChanged();
            }
        }
        private string _comment;
        public string Comment { get { return _comment; } set { _comment = value; NotifyPropertyChanged(); } }
    }
    /// <summary>
    /// Reply to posting a comment; Comment holds the ID of the new comment.
    /// </summary>
    public class PostCommentResponse : GenericResponse
    {
        public CommentID Comment { get; set; }
    }
    public class CommentID
    {
        public int ID { get; set; }
    }
}
