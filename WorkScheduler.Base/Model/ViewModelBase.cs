using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;

namespace WorkScheduler.Base.Model
{
    /// <summary>
    /// Base of the view models.
    /// </summary>
    public abstract class ViewModelBase : NotifyableObject
    {
        /// <summary>
        /// In debug builds, fails when the object has no public property of this name.
        /// </summary>
        [Conditional("DEBUG")]
        public virtual void VerifyPropertyName(string propertyName)
        {
            if (!string.IsNullOrEmpty(propertyName) && TypeDescriptor.GetProperties(this)[propertyName] == null)
                throw new ArgumentException("Invalid property name: " + propertyName, nameof(propertyName));
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            VerifyPropertyName(propertyName);
            base.OnPropertyChanged(propertyName);
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression.Body is MemberExpression member)
                OnPropertyChanged(member.Member.Name);
        }
    }
}
