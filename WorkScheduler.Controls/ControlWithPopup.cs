/*
 * Base class for controls that own a ControlPopup. On Loaded it hooks the host Window and the
 * nearest ScrollViewer ancestor, and on Unloaded it unhooks them through the same fields. Moving
 * or resizing the window takes keyboard focus away from the control, and scrolling repositions the
 * popup through popup_. Derived classes must assign popup_, because this class leaves it null.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using WorkScheduler.Controls.Utilities;

namespace WorkScheduler.Controls
{
    public abstract class ControlWithPopup : Control
    {
        protected Window window_;
        protected ScrollViewer scroller_;
        protected ControlPopup popup_;

        public ControlWithPopup() : base()
        {
            window_ = null;
            popup_ = null;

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

            // If no ScrollViewer ancestor is found, scroller_ stays null and scrolling is not
            // tracked.
            scroller_ = UIHelpers.GetVisualAncestor<ScrollViewer>(this);

            if (scroller_ != null)
            {
                scroller_.ScrollChanged += Scroller_ScrollChanged;
            }
        }

        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (window_ != null)
            {
                window_.SizeChanged -= Window_SizeChanged;
                window_.LocationChanged -= Window_LocationChanged;
            }

            if (scroller_ != null)
            {
                scroller_.ScrollChanged -= Scroller_ScrollChanged;
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ClearFocus();
        }

        private void Window_LocationChanged(object sender, System.EventArgs e)
        {
            ClearFocus();
        }

        private void Scroller_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            UpdatePopup();
        }

        protected void ClearFocus()
        {
            // Focus is cleared only when this control holds it, so other elements keep their
            // focus.
            if (this.IsKeyboardFocused)
            {
                Keyboard.ClearFocus();
            }
        }

        public void UpdatePopup()
        {
            // Does nothing until a derived class assigns popup_.
            popup_?.UpdatePosition();
        }
    }
}
