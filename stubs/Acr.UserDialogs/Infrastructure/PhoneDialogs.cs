// Stands in for Acr.UserDialogs (not served here): the dialogs kept where the phone shows them:
// whether loading is shown and its text, the toasts shown, and the dialogs waiting for an answer;
// Answer gives the user's choice to the dialog on top.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs.Infrastructure
{
    public class PhoneDialogs : IUserDialogs
    {
        readonly object gate = new object();
        readonly List<PendingDialog> pending = new List<PendingDialog>();
        readonly List<ToastConfig> toasts = new List<ToastConfig>();
        bool isLoading;
        string loadingText;

        internal PhoneDialogs()
        {
        }

        #region The phone's side

        public bool IsLoading
        {
            get { lock (gate) return isLoading; }
        }

        public string LoadingText
        {
            get { lock (gate) return loadingText; }
        }

        /// <summary>
        /// Every toast shown, the oldest first.
        /// </summary>
        public IReadOnlyList<ToastConfig> Toasts
        {
            get { lock (gate) return toasts.ToList(); }
        }

        /// <summary>
        /// The dialogs waiting for an answer, the oldest first; the last one is on top.
        /// </summary>
        public IReadOnlyList<PendingDialog> Pending
        {
            get { lock (gate) return pending.ToList(); }
        }

        /// <summary>
        /// The dialog on top, or null when none waits.
        /// </summary>
        public PendingDialog Top
        {
            get { lock (gate) return pending.LastOrDefault(); }
        }

        /// <summary>
        /// The app that showed them has gone (the phone starts an app again): no dialog, no
        /// loading, no toast is left.
        /// </summary>
        public void Forget()
        {
            lock (gate)
            {
                pending.Clear();
                toasts.Clear();
                isLoading = false;
                loadingText = null;
            }
        }

        /// <summary>
        /// Answers the dialog on top with the choice whose text is TEXT (case and surrounding
        /// blanks ignored) and runs what the app gave for it. False when no dialog waits or none
        /// of its choices is TEXT.
        /// </summary>
        public bool Answer(string text)
        {
            PendingDialog dialog;
            int choice;
            lock (gate)
            {
                dialog = pending.LastOrDefault();
                if (dialog == null)
                    return false;

                choice = IndexOf(dialog.Choices, text);
                if (choice < 0)
                    return false;

                pending.Remove(dialog);
            }
            dialog.Answer(choice);
            return true;
        }

        static int IndexOf(IReadOnlyList<string> choices, string text)
        {
            string wanted = (text ?? string.Empty).Trim();
            for (int i = 0; i < choices.Count; i++)
            {
                if (string.Equals((choices[i] ?? string.Empty).Trim(), wanted, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        #endregion

        #region Loading and toasts

        public void ShowLoading(string title = null)
        {
            lock (gate)
            {
                isLoading = true;
                loadingText = title;
            }
        }

        public void HideLoading()
        {
            lock (gate)
            {
                isLoading = false;
                loadingText = null;
            }
        }

        public IDisposable Toast(string title, TimeSpan? dismissTimer = null)
        {
            var config = new ToastConfig(title);
            if (dismissTimer.HasValue)
                config.Duration = dismissTimer.Value;
            return Toast(config);
        }

        public IDisposable Toast(ToastConfig config)
        {
            lock (gate)
            {
                toasts.Add(config);
            }
            return new Dismiss(() => { });
        }

        #endregion

        #region Dialogs

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            return Show(new PendingDialog(DialogKind.Alert, title, message, new[] { okText ?? "Ok" }, null));
        }

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            var done = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            var dialog = new PendingDialog(DialogKind.Alert, title, message, new[] { okText ?? "Ok" }, _ => done.TrySetResult(null));
            var shown = Show(dialog);

            if (cancelToken.HasValue)
            {
                cancelToken.Value.Register(() =>
                {
                    shown.Dispose();
                    done.TrySetCanceled();
                });
            }
            return done.Task;
        }

        public IDisposable Confirm(ConfirmConfig config)
        {
            return Show(new PendingDialog(DialogKind.Confirm, config.Title, config.Message,
                                          new[] { config.OkText, config.CancelText },
                                          choice => config.OnAction?.Invoke(choice == 0)));
        }

        public IDisposable ActionSheet(ActionSheetConfig config)
        {
            var options = config.Options.ToList();
            if (config.Cancel != null)
                options.Add(config.Cancel);

            return Show(new PendingDialog(DialogKind.ActionSheet, config.Title, null,
                                          options.Select(o => o.Text).ToList(),
                                          choice => options[choice].Action?.Invoke()));
        }

        /// <summary>
        /// Puts the dialog on top; disposing what comes back takes it off unanswered.
        /// </summary>
        IDisposable Show(PendingDialog dialog)
        {
            lock (gate)
            {
                pending.Add(dialog);
            }
            return new Dismiss(() =>
            {
                lock (gate)
                {
                    pending.Remove(dialog);
                }
            });
        }

        #endregion

        class Dismiss : IDisposable
        {
            Action action;

            public Dismiss(Action action)
            {
                this.action = action;
            }

            public void Dispose()
            {
                Interlocked.Exchange(ref action, null)?.Invoke();
            }
        }
    }
}
