// Stands in for Acr.UserDialogs (not served here): the dialog calls the app makes.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    /// <summary>
    /// This stub declares only these calls; the Acr.UserDialogs interface also declares prompts and
    /// logins.
    /// </summary>
    public interface IUserDialogs
    {
        void ShowLoading(string title = null);

        void HideLoading();

        IDisposable Toast(string title, TimeSpan? dismissTimer = null);

        IDisposable Toast(ToastConfig config);

        IDisposable Alert(string message, string title = null, string okText = null);

        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);

        IDisposable Confirm(ConfirmConfig config);

        IDisposable ActionSheet(ActionSheetConfig config);
    }
}
