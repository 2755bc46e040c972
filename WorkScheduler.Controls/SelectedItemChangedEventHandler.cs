/*
 * Signature for handlers notified when a control's selected item changes.
 */
namespace WorkScheduler.Controls
{
  public delegate void SelectedItemChangedEventHandler(
    object sender, SelectedItemChangedEventArgs args
  );
}
