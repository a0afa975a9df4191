/*
 * Builds in code a list item template that shows each CommentToDisplay as its date above its
 * comment text.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NORBEMEX.ViewModels.TSM;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using NORBEMEX.Models;

namespace NORBEMEX.Views.TSM.Services.DrawerViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_Job_Comments : ContentView, INotifyPropertyChanged
    {
        #region Templates
        /// <summary>
        /// Item template for a single comment, showing its date and its text
        /// </summary>
        internal static DataTemplate CreateCommentTemplate()
        {
            // The factory runs once for each item view created, so every item gets its own pair of
            // labels.
            return new DataTemplate(() =>
            {
                var dateLabel = new Label();
                // Using nameof means renaming the property fails the build instead of leaving the
                // label empty; the path resolves against the item's BindingContext.
                dateLabel.SetBinding(Label.TextProperty, nameof(CommentToDisplay.DateToDisplay));

                var commentLabel = new Label();
                commentLabel.SetBinding(Label.TextProperty, nameof(CommentToDisplay.Comment));

                // StackLayout stacks vertically by default, which puts the date above the comment.
                return new StackLayout
                {
                    Children = { dateLabel, commentLabel }
                };
            });
        }
        #endregion
    }
}
