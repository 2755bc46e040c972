/*
 * Orders key/value pairs by key alone, so pairs with equal keys compare as 0 whatever their
 * values.
 */
namespace WorkScheduler.Base.Util
{
    /// <summary>
    /// Compares key/value pairs by their keys.
    /// </summary>
    public class KeyValuePairKeyComparer<TKey, TValue> : IComparer<KeyValuePair<TKey, TValue>>
    {
        private readonly IComparer<TKey> keyComparer_;

        public KeyValuePairKeyComparer(IComparer<TKey> keyComparer)
        {
            // A null comparer falls back to Comparer<TKey>.Default.
            keyComparer_ = keyComparer ?? Comparer<TKey>.Default;
        }

        public int Compare(KeyValuePair<TKey, TValue> x, KeyValuePair<TKey, TValue> y) => keyComparer_.Compare(x.Key, y.Key);
    }
}
