// Stands in for Acr.UserDialogs (not served here): UserDialogs.Instance, the dialogs the app
// shows; Phone is the same object seen from the phone, which shows and answers them.
using Acr.UserDialogs.Infrastructure;

namespace Acr.UserDialogs
{
    public static class UserDialogs
    {
        static readonly PhoneDialogs phone = new PhoneDialogs();

        public static IUserDialogs Instance => phone;

        /// <summary>
        /// The phone's side: loading, toasts and the dialogs waiting for an answer.
        /// </summary>
        public static PhoneDialogs Phone => phone;
    }
}
