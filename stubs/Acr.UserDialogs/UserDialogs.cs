// Stand-in for Acr.UserDialogs: alerts, confirms and prompts are the current page's
// Xamarin.Forms dialogs, which the host answers; loading, progress and toasts only report their text.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public enum MaskType { Black, Clear, Gradient, None }

    public enum InputType { Default, EmailAddress, Name, Number, DecimalNumber, Password, NumericPassword, Phone, Url }

    public enum ToastPosition { Top, Bottom }

    public class AlertConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
    }

    public class ProgressDialogConfig
    {
        public string Title { get; set; }
        public bool AutoShow { get; set; }
        public string CancelText { get; set; }
        public MaskType MaskType { get; set; }
        public bool IsDeterministic { get; set; }
        public Action OnCancel { get; set; }
    }

    public class ToastConfig
    {
        public ToastConfig(string message) { Message = message; }
        public string Message { get; }
        public System.Drawing.Color? BackgroundColor { get; set; }
        public ToastPosition? Position { get; set; }
        public string Icon { get; set; }
        public TimeSpan Duration { get; set; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text) { Ok = ok; Value = text; }
        public bool Ok { get; }
        public string Value { get; }
    }

    public interface IProgressDialog
    {
        void Hide();
    }

    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        IDisposable Alert(AlertConfig config);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);
        Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null);
        IProgressDialog Progress(ProgressDialogConfig config);
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
        IDisposable Toast(string title, TimeSpan? dismissTimer = null);
        IDisposable Toast(ToastConfig config);
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; } = new UserDialogs();

        /// <summary>Raised with the text of each loading, progress or toast message.</summary>
        public static event Action<string> Notified;

        class Disposable : IDisposable, IProgressDialog
        {
            public void Dispose() { }
            public void Hide() { }
        }

        static Page CurrentPage
        {
            get
            {
                var main = Application.Current?.MainPage;
                if (main == null) return null;
                var page = main.Navigation.ModalStack.LastOrDefault() ?? main;
                return page is NavigationPage navigationPage ? navigationPage.CurrentPage : page;
            }
        }

        public IDisposable Alert(string message, string title = null, string okText = null) =>
            Alert(new AlertConfig { Message = message, Title = title, OkText = okText ?? "Ok" });

        public IDisposable Alert(AlertConfig config)
        {
            CurrentPage?.DisplayAlert(config.Title, config.Message, config.OkText);
            return new Disposable();
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null) =>
            ConfirmAsync(new ConfirmConfig { Message = message, Title = title, OkText = okText ?? "Ok", CancelText = cancelText ?? "Cancel" }, cancelToken);

        public Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null) =>
            CurrentPage?.DisplayAlert(config.Title, config.Message, config.OkText, config.CancelText) ?? Task.FromResult(false);

        public async Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null)
        {
            var page = CurrentPage;
            // The cancellation token and input type are ignored here, unlike Acr.UserDialogs,
            // which uses both; with no current page nothing is shown and the result has Ok false.
            var text = page == null ? null : await page.DisplayPromptAsync(title, message, okText ?? "Ok", cancelText ?? "Cancel", placeholder);
            return new PromptResult(text != null, text ?? "");
        }

        public IProgressDialog Progress(ProgressDialogConfig config)
        {
            // Unlike Acr.UserDialogs, no progress dialog is shown; only the title goes out through
            // Notified, and the returned handle's Hide does nothing.
            Notified?.Invoke(config.Title);
            return new Disposable();
        }

        public void ShowLoading(string title = null, MaskType? maskType = null) => Notified?.Invoke(title);

        /// <summary>
        /// Does nothing here, whereas Acr.UserDialogs hides the loading dialog that ShowLoading
        /// showed.
        /// </summary>
        public void HideLoading() { }

        public IDisposable Toast(string title, TimeSpan? dismissTimer = null) => Toast(new ToastConfig(title));

        public IDisposable Toast(ToastConfig config)
        {
            // No toast appears and its position, duration and colours are ignored, unlike
            // Acr.UserDialogs, which shows it on screen.
            Notified?.Invoke(config.Message);
            return new Disposable();
        }
    }
}
