/*
 * Shows view models either in a MaterialDesign DialogHost or in a separate ShowView window, and
 * closes them through ShowViewClose messages sent under an ident code. Each show call registers a
 * one-shot close handler for its code. Close, or any other sender of ShowViewClose with that code,
 * triggers the handler, which unregisters itself and closes the dialog or window with the carried
 * result. All window variants funnel into the private Show, which builds and styles the window and
 * blocks only for modal display.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MaterialDesignThemes.Wpf;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Notification;
using WorkScheduler.View;

namespace WorkScheduler.Util
{
    internal class ShowWindow : IShowWindow
    {
        protected IMessenger Messenger { get; private set; }

        public ShowWindow(IMessenger messenger)
        {
            Messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
        }

        public async Task<bool> ShowDialogAsync(object viewModel, string messengerIdentCode = null, Action startAction = null)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }

            // If a close handler is still registered under this code, an earlier dialog or window
            // shown with it is still open, so it is closed with false first; comparing with true
            // turns a null code list into false.
            if (Messenger.GetIdentCodes<ShowViewClose>()?.Any(x => x == messengerIdentCode) == true)
            {
                Messenger.Send(new ShowViewClose(false), messengerIdentCode);
            }

            DialogSession session = null;

            // A null ident code targets the default DialogHost. The opened callback captures the
            // session the close handler needs and starts startAction on the thread pool, not on
            // the UI thread.
            var result = DialogHost.Show(viewModel, messengerIdentCode, (sender, args) =>
            {
                session = args.Session;
                if (startAction != null)
                {
                    Task.Run(startAction);
                }
            });

            // One-shot handler: it unregisters itself before closing and skips Close when the
            // session has already ended by another path.
            Messenger.Register<ShowViewClose>(viewModel, messengerIdentCode, x =>
            {
                Messenger.Unregister<ShowViewClose>(viewModel, messengerIdentCode);
                if (!session.IsEnded)
                {
                    session.Close(x.DialogResult);
                }
            });

            // The dialog result is an object, so only a boxed true gives true; null, false or a
            // non-bool result all give false.
            return await result as bool? == true;
        }

        public bool ShowDialogWindow(object viewModel, string title, string messengerIdentCode = null, Action startAction = null)
        {
            // Modal window 50 pixels smaller than the main window in each direction, e.g. a 1200
            // by 800 main window gives 1150 by 750; true only for ShowViewClose(true).
            return Show(viewModel, title, messengerIdentCode, null, (int) Application.Current.MainWindow.ActualWidth - 50, (int) Application.Current.MainWindow.ActualHeight - 50, startAction, true) == true;
        }

        public async Task<bool> ShowDialogWindowAsync(object viewModel, string title, string messengerIdentCode = null, Action startAction = null)
        {
            // Task.Yield lets the caller's await return first; the blocking part then resumes on
            // the caller's synchronization context, which keeps window creation on the UI thread
            // when called from there.
            await Task.Yield();
            return ShowDialogWindow(viewModel, title, messengerIdentCode, startAction);
        }

        public bool ShowDialogOwnWindow(object viewModel, string messengerIdentCode = null, Action startAction = null, int? width = null, int? height = null)
        {
            // Width and height fall back to the main-window-minus-50 size independently, so
            // passing only a width still derives the height.
            return Show(viewModel, string.Empty, messengerIdentCode, null, width ?? (int)Application.Current.MainWindow.ActualWidth - 50,  height ?? (int)Application.Current.MainWindow.ActualHeight - 50, startAction, true, true) == true;
        }

        public async Task<bool> ShowDialogOwnWindowAsync(object viewModel, string messengerIdentCode = null, Action startAction = null, int? width = null, int? height = null)
        {
            await Task.Yield();
            return ShowDialogOwnWindow(viewModel, messengerIdentCode, startAction, width, height);
        }

        void IShowWindow.Show(object viewModel, string title, string messengerIdentCode, object container, int? width, int? height, Action startAction)
        {
            // The non-modal path returns nothing, so the ident code is the only way to close the
            // window later. container must be a UIElement or null, otherwise the cast throws.
            if (messengerIdentCode == null)
            {
                throw new ArgumentNullException(nameof(messengerIdentCode));
            }

            Show(viewModel, title, messengerIdentCode, (UIElement)container, width, height, startAction, false);
        }

        /// <summary>
        /// Closes the window or dialog shown with this ident code.
        /// </summary>
        public void Close(bool dialogResult, string messengerIdentCode)
        {
            Messenger.TrySend(new ShowViewClose(dialogResult), messengerIdentCode);
        }

        private bool? Show(object viewModel, string title, string messengerIdentCode, UIElement container, int? width, int? height, Action startAction, bool dialog, bool ownStyle = false)
        {
            // Modal windows stay out of the taskbar and ignore Escape; non-modal ones appear in
            // the taskbar and close on Escape. A null title or view model throws before anything
            // is shown.
            var window = new ShowView
            {
                Title = title ?? throw new ArgumentNullException(nameof(title)),
                DataContext = viewModel ?? throw new ArgumentNullException(nameof(viewModel)),
                ShowInTaskbar = !dialog,
                WindowStyle = WindowStyle.SingleBorderWindow,
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                CloseOnEscape = !dialog,
            };

            // Borderless, transparent, topmost and centred on its owner. WindowStyle is set to
            // None before AllowsTransparency because WPF refuses transparency on a window with a
            // border style.
            if (ownStyle)
            {
                window.ResizeMode = ResizeMode.NoResize;
                window.Background = Brushes.Transparent;
                window.WindowStyle = WindowStyle.None;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.AllowsTransparency = true;
                window.Topmost = true;
                window.CloseOnEscape = true;
            }

            if (startAction != null)
            {
                window.Loaded += (s, e) => { Task.Run(startAction); };
            }

            if (width != null)
            {
                window.Width = width.Value;
            }

            if (height != null)
            {
                window.Height = height.Value;
            }

            if (container != null)
            {
                window.Content = container;
            }
            else
            {
                // The empty Binding binds Content to the window's DataContext, the view model, so
                // WPF picks the view through data templates for its type.
                var cont = new ContentControl();
                cont.SetBinding(ContentControl.ContentProperty, new System.Windows.Data.Binding());
                window.Content = cont;
            }

            var dialogResult = false;
            // The handler records the result and closes the window, unregistering first so that a
            // repeated message for the same code does nothing more.
            Messenger.Register<ShowViewClose>(window, messengerIdentCode, x =>
            {
                Messenger.Unregister<ShowViewClose>(window, messengerIdentCode);
                dialogResult = x.DialogResult;
                window.Close();
            });

            // ShowDialog blocks until the window closes, so dialogResult carries the message's
            // value; Show returns at once, so the non-modal path returns false.
            if (dialog)
            {
                window.ShowDialog();
            }
            else
            {
                window.Show();
            }

            Application.Current.MainWindow.Focus();

            return dialogResult;
        }
    }
}
