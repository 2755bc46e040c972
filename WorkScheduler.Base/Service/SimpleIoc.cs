using System.Reflection;

namespace WorkScheduler.Base.Service
{
    /// <summary>
    /// Marks the constructor that <see cref="SimpleIoc"/> uses when a class has more than one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor)]
    public sealed class PreferredConstructorAttribute : Attribute
    {
    }

    /// <summary>
    /// Small IoC container: registered types are created once on first request; their constructor
    /// parameters are resolved from the container.
    /// </summary>
    public class SimpleIoc
    {
        private readonly Dictionary<Type, Func<object>> factories_ = new();
        private readonly Dictionary<Type, object> instances_ = new();
        private readonly object lock_ = new();

        public static SimpleIoc Default { get; } = new SimpleIoc();

        /// <summary>
        /// Registers a class that is created on the first request of itself.
        /// </summary>
        public void Register<TClass>() where TClass : class
        {
            Register<TClass, TClass>();
        }

        /// <summary>
        /// Registers a class that is created on the first request of the interface.
        /// </summary>
        public void Register<TInterface, TClass>() where TClass : class, TInterface
        {
            lock (lock_)
            {
                instances_.Remove(typeof(TInterface));
                factories_[typeof(TInterface)] = () => CreateInstance(typeof(TClass));
            }
        }

        /// <summary>
        /// Registers an existing instance; without a key it is the one <see cref="GetInstance{T}()"/> returns.
        /// Nothing asks for a keyed instance, so one is not kept.
        /// </summary>
        public void Register<TClass>(TClass instance, string key = null) where TClass : class
        {
            lock (lock_)
            {
                if (key == null)
                    instances_[typeof(TClass)] = instance ?? throw new ArgumentNullException(nameof(instance));
            }
        }

        public T GetInstance<T>() => (T)GetInstance(typeof(T));

        /// <summary>
        /// Creates a new object of a class that need not be registered, filling its constructor
        /// from the container.
        /// </summary>
        public T CreateInstance<T>() => (T)CreateInstance(typeof(T));

        private object GetInstance(Type type)
        {
            Func<object> factory;
            lock (lock_)
            {
                if (instances_.TryGetValue(type, out var instance))
                    return instance;
                if (!factories_.TryGetValue(type, out factory))
                    throw new InvalidOperationException($"Type not found in cache: {type.FullName}");
            }

            var created = factory();
            lock (lock_)
            {
                if (instances_.TryGetValue(type, out var instance))
                    return instance;
                instances_[type] = created;
            }
            return created;
        }

        private object CreateInstance(Type type)
        {
            var constructors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(c => !c.IsPrivate).ToArray();
            var constructor = constructors.FirstOrDefault(c => c.GetCustomAttribute<PreferredConstructorAttribute>() != null)
                ?? (constructors.Length == 1 ? constructors[0] : constructors.FirstOrDefault(c => c.IsPublic && c.GetParameters().Length == 0))
                ?? throw new InvalidOperationException($"Cannot choose a constructor of {type.FullName}: mark one with [PreferredConstructor]");

            var parameters = constructor.GetParameters().Select(p => GetInstance(p.ParameterType)).ToArray();
            return constructor.Invoke(parameters);
        }
    }
}
