// Stand-in for the Android phone: its dialogs. Alerts, action sheets and prompts that pages raise
// wait here until the user answers them (the phone's `answer TEXT`).
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public partial class Dialogs
    {
        readonly List<object> pending = new List<object>();

        public Dialogs()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (_, a) => pending.Add(a));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (_, a) => pending.Add(a));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (_, a) => pending.Add(a));
        }

        public bool Waiting => pending.Count > 0 || CustomWaiting();

        // A loading dialog is up.
        public bool Loading
        {
            get
            {
                var loading = false;
                LoadingMisc(ref loading);
                return loading;
            }
        }

        public IEnumerable<string> Describe()
        {
            foreach (var d in pending)
            {
                switch (d)
                {
                    case AlertArguments a:
                        yield return "[alert] " + Join(a.Title, a.Message) + " " + Buttons(a.Accept, a.Cancel);
                        break;
                    case ActionSheetArguments s:
                        yield return "[choose] " + s.Title + " " + Buttons(new[] { s.Destruction }.Concat(s.Buttons ?? Enumerable.Empty<string>()).Append(s.Cancel).ToArray());
                        break;
                    case PromptArguments p:
                        yield return "[prompt] " + Join(p.Title, p.Message) + " (" + p.Placeholder + ") " + Buttons(p.Accept, p.Cancel);
                        break;
                }
            }
            foreach (var line in CustomDescribe())
                yield return line;
        }

        static string Join(string title, string message) =>
            string.IsNullOrEmpty(title) ? message : string.IsNullOrEmpty(message) ? title : title + ": " + message;

        static string Buttons(params string[] buttons) =>
            string.Concat(buttons.Where(b => !string.IsNullOrEmpty(b)).Select(b => "[" + b + "]"));

        // Answers the oldest dialog: a button's text, or for a prompt the text typed.
        public bool Answer(string text)
        {
            if (pending.Count == 0)
                return CustomAnswer(text);
            var d = pending[0];
            pending.RemoveAt(0);
            switch (d)
            {
                case AlertArguments a:
                    // Any answer other than the cancel text, compared without case, accepts the
                    // alert, even a word that names neither button, unlike a real alert, which
                    // offers only its buttons to tap.
                    a.SetResult(!string.Equals(text, a.Cancel, StringComparison.OrdinalIgnoreCase));
                    break;
                case ActionSheetArguments s:
                    // The typed text becomes the choice whether or not it matches a listed button,
                    // unlike a real action sheet, where only one of the shown buttons can be
                    // chosen.
                    s.SetResult(text);
                    break;
                case PromptArguments p:
                    p.SetResult(string.Equals(text, p.Cancel, StringComparison.OrdinalIgnoreCase) ? null : text);
                    break;
            }
            return true;
        }

        partial void WaitingMisc(ref bool waiting);
        partial void LoadingMisc(ref bool loading);
        partial void DescribeMisc(List<string> lines);
        partial void AnswerMisc(string text, ref bool answered);

        bool CustomWaiting()
        {
            var waiting = false;
            WaitingMisc(ref waiting);
            return waiting;
        }

        IEnumerable<string> CustomDescribe()
        {
            var lines = new List<string>();
            DescribeMisc(lines);
            return lines;
        }

        bool CustomAnswer(string text)
        {
            var answered = false;
            AnswerMisc(text, ref answered);
            return answered;
        }
    }
}
