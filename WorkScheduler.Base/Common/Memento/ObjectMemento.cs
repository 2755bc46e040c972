namespace WorkScheduler.Base.Common.Memento
{
    /// <summary>
    /// The value a property of an object had before it changed.
    /// </summary>
    public class ObjectMemento : IMemento
    {
        private readonly object target_;
        private readonly string propertyName_;
        private readonly object value_;

        public ObjectMemento(object target, string propertyName, object value)
        {
            target_ = target ?? throw new ArgumentNullException(nameof(target));
            propertyName_ = propertyName;
            value_ = value;
        }

        /// <summary>
        /// Sets the old value again and returns the memento of the value it replaces.
        /// </summary>
        public IMemento Apply()
        {
            var property = target_.GetType().GetProperty(propertyName_);
            var current = property.GetValue(target_);
            property.SetValue(target_, value_);
            return new ObjectMemento(target_, propertyName_, current);
        }
    }
}
