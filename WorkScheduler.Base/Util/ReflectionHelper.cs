/*
 * Walks a dotted property path using types alone, without an object, and returns one PropertyInfo
 * per segment in order.
 */
using System.Reflection;

namespace WorkScheduler.Base.Util
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// The properties along a dotted path ("CostUnit.Description"), starting at the type.
        /// </summary>
        public static IEnumerable<PropertyInfo> GetPropertyInfoChain(Type type, string path)
        {
            var chain = new List<PropertyInfo>();
            // Null, empty and doubled dots give no segments, so an empty path yields an empty
            // chain.
            foreach (var name in (path ?? string.Empty).Split('.', StringSplitOptions.RemoveEmptyEntries))
            {
                var property = type.GetProperty(name) ?? throw new ArgumentException($"{type.Name} has no property {name}", nameof(path));
                chain.Add(property);
                // Each next name is looked up on the type of the property just found, e.g.
                // Description on the type of CostUnit.
                type = property.PropertyType;
            }
            return chain;
        }
    }
}
