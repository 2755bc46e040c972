namespace WorkScheduler.Base.Interface
{
    /// <summary>
    /// Shows view models as dialogs; a dialog shown with an identification code closes when a
    /// ShowViewClose with that code is sent. A container is the view (a UIElement) to show the
    /// view model in.
    /// </summary>
    public interface IShowWindow
    {
        System.Threading.Tasks.Task<bool> ShowDialogAsync(object viewModel, string messengerIdentCode = null, Action startAction = null);
        System.Threading.Tasks.Task<bool> ShowDialogWindowAsync(object viewModel, string title, string messengerIdentCode = null, Action startAction = null);
        bool ShowDialogOwnWindow(object viewModel, string messengerIdentCode = null, Action startAction = null, int? width = null, int? height = null);
        System.Threading.Tasks.Task<bool> ShowDialogOwnWindowAsync(object viewModel, string messengerIdentCode = null, Action startAction = null, int? width = null, int? height = null);
        void Show(object viewModel, string title, string messengerIdentCode, object container, int? width, int? height, Action startAction = null);
        void Close(bool dialogResult, string messengerIdentCode);
    }
}
