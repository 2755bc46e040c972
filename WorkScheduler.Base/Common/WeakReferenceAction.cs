using System.Reflection;

namespace WorkScheduler.Base.Common
{
    /// <summary>
    /// An action that does not keep its recipient alive. A method of the recipient itself is held
    /// by a weak reference; any other delegate (a closure) is held as it is, while the recipient
    /// decides whether the action is alive.
    /// </summary>
    public class WeakReferenceAction
    {
        private readonly MethodInfo method_;
        private readonly Delegate action_;
        private bool unloaded_;

        protected WeakReferenceAction(object recipient, Delegate action)
        {
            Target = new WeakReference(recipient ?? throw new ArgumentNullException(nameof(recipient)));
            if (action.Target != null && ReferenceEquals(action.Target, recipient))
                method_ = action.Method;
            else
                action_ = action;
        }

        /// <summary>
        /// The recipient.
        /// </summary>
        public WeakReference Target { get; }

        public bool IsAlive => !unloaded_ && Target.IsAlive;

        public void Execute() => Invoke(new object[] { null });

        public void Unload() => unloaded_ = true;

        protected void Invoke(object[] args)
        {
            if (!IsAlive)
                return;
            if (method_ != null)
            {
                var recipient = Target.Target;
                if (recipient != null)
                    method_.Invoke(recipient, args);
            }
            else
            {
                action_.DynamicInvoke(args);
            }
        }
    }

    public class WeakReferenceAction<T> : WeakReferenceAction
    {
        public WeakReferenceAction(object recipient, Action<T> action)
            : base(recipient, action ?? throw new ArgumentNullException(nameof(action)))
        {
        }

        public void Execute(T parameter) => Invoke(new object[] { parameter });
    }
}
