/*
 * Implements IShowWindow for the tests. Each dialog method returns Answer applied to the view
 * model, either directly or as a completed task. Show only records the view model in Shown, and
 * Close does nothing. By default each dialog is accepted, and a test can replace Answer to decide
 * per view model.
 */
using WorkScheduler.Base.Interface;
using Task = System.Threading.Tasks.Task;

namespace WorkScheduler.Tests.Program
{
    /// <summary>
    /// The dialogs of the tests: every dialog is answered with Answer; shown views are counted.
    /// </summary>
    public class FakeShowWindow : IShowWindow
    {
        public Func<object, bool> Answer { get; set; } = _ => true;
        public List<object> Shown { get; } = new();

        public System.Threading.Tasks.Task<bool> ShowDialogAsync(object viewModel, string messengerIdentCode = null, Action startAction = null) => Task.FromResult(Answer(viewModel));
        public System.Threading.Tasks.Task<bool> ShowDialogWindowAsync(object viewModel, string title, string messengerIdentCode = null, Action startAction = null) => Task.FromResult(Answer(viewModel));
        public bool ShowDialogOwnWindow(object viewModel, string messengerIdentCode = null, Action startAction = null, int? width = null, int? height = null) => Answer(viewModel);
        public System.Threading.Tasks.Task<bool> ShowDialogOwnWindowAsync(object viewModel, string messengerIdentCode = null, Action startAction = null, int? width = null, int? height = null) => Task.FromResult(Answer(viewModel));
        public void Show(object viewModel, string title, string messengerIdentCode, object container, int? width, int? height, Action startAction = null) => Shown.Add(viewModel);
        public void Close(bool dialogResult, string messengerIdentCode) { }
    }
}
