// Stand-in for the Blend behaviours package (System.Windows.Interactivity), which NuGet does not
// serve here: Behavior<T> and the Interaction.Behaviors collection that XAML attaches it with.
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Logic attached to an element: OnAttached when it joins the element, OnDetaching when it leaves.
    /// </summary>
    public abstract class Behavior : DependencyObject
    {
        protected DependencyObject AssociatedObjectBase { get; private set; }

        internal void Attach(DependencyObject associatedObject)
        {
            AssociatedObjectBase = associatedObject;
            OnAttached();
        }

        internal void Detach()
        {
            OnDetaching();
            AssociatedObjectBase = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject => (T)AssociatedObjectBase;
    }

    /// <summary>
    /// The behaviours of one element; adding attaches them, removing detaches them.
    /// </summary>
    public sealed class BehaviorCollection : ObservableCollection<Behavior>
    {
        private readonly DependencyObject owner_;

        internal BehaviorCollection(DependencyObject owner)
        {
            owner_ = owner;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            foreach (Behavior behavior in e.OldItems ?? Array.Empty<Behavior>())
                behavior.Detach();
            foreach (Behavior behavior in e.NewItems ?? Array.Empty<Behavior>())
                behavior.Attach(owner_);
            base.OnCollectionChanged(e);
        }
    }

    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

        /// <summary>
        /// The behaviours of the element, made on first use (XAML adds to it).
        /// </summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (obj.GetValue(BehaviorsProperty) is not BehaviorCollection behaviors)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}
