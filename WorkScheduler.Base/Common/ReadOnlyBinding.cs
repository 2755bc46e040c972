using System.Windows;
using System.Windows.Data;

namespace WorkScheduler.Base.Common
{
    /// <summary>
    /// Passes the value of a (read-only) dependency property of the target object on to the
    /// source of Binding, which is written one way to the source.
    /// </summary>
    public class ReadOnlyBinding : Freezable
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(object), typeof(ReadOnlyBinding), new PropertyMetadata(null, OnValueChanged));

        public static readonly DependencyProperty OutputProperty =
            DependencyProperty.Register(nameof(Output), typeof(object), typeof(ReadOnlyBinding));

        /// <summary>
        /// The property of the target object that is read.
        /// </summary>
        public DependencyProperty Property { get; set; }

        /// <summary>
        /// Where the value is written.
        /// </summary>
        public Binding Binding { get; set; }

        public object Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        public object Output { get => GetValue(OutputProperty); set => SetValue(OutputProperty, value); }

        public void SetupTargetBinding(DependencyObject targetObject)
        {
            if (targetObject == null || Property == null || Binding == null) return;

            Binding.Mode = BindingMode.OneWayToSource;
            BindingOperations.SetBinding(this, OutputProperty, Binding);
            BindingOperations.SetBinding(this, ValueProperty, new Binding { Source = targetObject, Path = new PropertyPath(Property), Mode = BindingMode.OneWay });
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.SetCurrentValue(OutputProperty, e.NewValue);
        }

        protected override Freezable CreateInstanceCore() => new ReadOnlyBinding();
    }
}
