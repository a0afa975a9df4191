// Stands in for Acr.UserDialogs (not served here): a yes/no question and what runs on its answer.
using System;

namespace Acr.UserDialogs
{
    public class ConfirmConfig
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string OkText { get; set; } = "Ok";

        public string CancelText { get; set; } = "Cancel";

        /// <summary>
        /// Gets true when the user chose OkText, false for CancelText.
        /// </summary>
        public Action<bool> OnAction { get; set; }
    }
}
