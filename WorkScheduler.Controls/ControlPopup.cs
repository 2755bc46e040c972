/*
 * A Popup that follows its host window. Once loaded, it finds the containing Window and reapplies
 * its vertical offset each time that window is resized or moved, so WPF recomputes where the open
 * popup sits. The handlers are attached on Loaded and removed on Unloaded through the shared
 * window_ field.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace WorkScheduler.Controls
{
    public class ControlPopup : Popup
    {
        private Window window_;

        public ControlPopup()
        {
            window_ = null;

            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
        }

        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            window_ = Window.GetWindow(this);

            if (window_ != null)
            {
                window_.SizeChanged += Window_SizeChanged;
                window_.LocationChanged += Window_LocationChanged;
            }
        }

        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (window_ != null)
            {
                window_.SizeChanged -= Window_SizeChanged;
                window_.LocationChanged -= Window_LocationChanged;
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdatePosition();
        }

        private void Window_LocationChanged(object sender, System.EventArgs e)
        {
            UpdatePosition();
        }

        public void UpdatePosition()
        {
            if (IsOpen)
            {
                double fOffset = VerticalOffset;
                // Moving the offset by one and then restoring it makes WPF reposition the popup.
                // Assigning the same value alone would not register as a change, so the popup
                // would not move.
                VerticalOffset = fOffset + 1;
                VerticalOffset = fOffset;
            }
        }
    }
}
