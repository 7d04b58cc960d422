// Stand-in for the Acr.UserDialogs package (not served by NuGet). Dialogs go through
// Xamarin.Forms' own Page.DisplayAlert and DisplayPromptAsync on the shown page, which the phone's
// screen answers; loading marks that page busy; a toast is written to the screen's output.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }
        void Show();
        void Hide();
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Placeholder { get; set; }
        public string Text { get; set; }
        public string OkText { get; set; } = "OK";
        public string CancelText { get; set; } = "Cancel";
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }
        public string Text { get; }
        public string Value => Text;
    }

    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null);
        Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", CancellationToken? cancelToken = null);
        void ShowLoading(string title = null);
        void HideLoading();
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true);
        IDisposable Toast(string message, TimeSpan? dismissTimer = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new FormsUserDialogs();
    }

    class FormsUserDialogs : IUserDialogs
    {
        IProgressDialog _loading;

        internal static Page ShownPage
        {
            get
            {
                var main = Application.Current.MainPage;
                return main.Navigation.ModalStack.LastOrDefault() ?? main;
            }
        }

        /// <summary>
        /// The returned handle does nothing on Dispose here, while in Acr.UserDialogs disposing it
        /// dismisses the alert.
        /// </summary>
        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            AlertAsync(message, title, okText);
            return new Disposable(null);
        }

        /// <summary>
        /// Here and in ConfirmAsync and PromptAsync the cancelToken is ignored, whereas
        /// Acr.UserDialogs closes the dialog when the token is cancelled.
        /// </summary>
        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            return Device.InvokeOnMainThreadAsync(() => ShownPage.DisplayAlert(title, message, okText ?? "OK"));
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            return Device.InvokeOnMainThreadAsync(() => ShownPage.DisplayAlert(title, message, okText ?? "OK", cancelText ?? "Cancel"));
        }

        public async Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null)
        {
            var text = await Device.InvokeOnMainThreadAsync(() => ShownPage.DisplayPromptAsync(
                config.Title, config.Message ?? config.Placeholder, config.OkText, config.CancelText, config.Placeholder, -1, Keyboard.Default, config.Text ?? string.Empty));
            return new PromptResult(text != null, text ?? string.Empty);
        }

        public Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", CancellationToken? cancelToken = null)
        {
            return PromptAsync(new PromptConfig { Message = message, Title = title, OkText = okText ?? "OK", CancelText = cancelText ?? "Cancel", Placeholder = placeholder });
        }

        public void ShowLoading(string title = null)
        {
            _loading?.Hide();
            _loading = Loading(title);
        }

        public void HideLoading()
        {
            _loading?.Hide();
            _loading = null;
        }

        /// <summary>
        /// onCancel and cancelText are ignored and no title or overlay is drawn, whereas
        /// Acr.UserDialogs shows a progress dialog with the title and an optional cancel button
        /// that calls onCancel.
        /// </summary>
        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true)
        {
            var dialog = new ProgressDialog { Title = title };
            if (show)
                dialog.Show();
            return dialog;
        }

        /// <summary>
        /// dismissTimer is ignored and the handle does nothing, whereas Acr.UserDialogs shows the
        /// toast on screen and disposing the handle dismisses it.
        /// </summary>
        public IDisposable Toast(string message, TimeSpan? dismissTimer = null)
        {
            Console.WriteLine($"(toast) {message}");
            return new Disposable(null);
        }
    }

    /// <summary>
    /// Marks the page shown when it opens as busy until it is hidden.
    /// </summary>
    class ProgressDialog : IProgressDialog
    {
        Page _page;

        public string Title { get; set; }

        public void Show()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _page = FormsUserDialogs.ShownPage;
                _page.IsBusy = true;
            });
        }

        public void Hide()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (_page != null)
                    _page.IsBusy = false;
            });
        }

        public void Dispose() => Hide();
    }

    class Disposable : IDisposable
    {
        readonly Action _action;

        public Disposable(Action action) => _action = action;

        public void Dispose() => _action?.Invoke();
    }
}
