/*
 * Declares one method returning a title string for a dialog.
 */
namespace WorkScheduler.Base.Interface
{
    public interface IDialogViewModel
    {
        string GetTitle();
    }
}
