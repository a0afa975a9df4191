// Stands in for Acr.UserDialogs (not served here): a dialog on the phone's screen waiting for the
// user's answer, with its title, message and the choices the user may give.
using System;
using System.Collections.Generic;

namespace Acr.UserDialogs.Infrastructure
{
    public enum DialogKind
    {
        Alert,
        Confirm,
        ActionSheet
    }

    public class PendingDialog
    {
        readonly Action<int> onAnswer;

        internal PendingDialog(DialogKind kind, string title, string message, IReadOnlyList<string> choices, Action<int> onAnswer)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Choices = choices;
            this.onAnswer = onAnswer;
        }

        public DialogKind Kind { get; }

        public string Title { get; }

        public string Message { get; }

        /// <summary>
        /// The buttons, in the order shown; for a confirmation OK then Cancel, for an action sheet
        /// its options then Cancel.
        /// </summary>
        public IReadOnlyList<string> Choices { get; }

        internal void Answer(int choice)
        {
            onAnswer?.Invoke(choice);
        }
    }
}
