using System.Collections.Generic;

namespace Cymemex.Common.Infrastructure.CollectionClasses
{
    /// <summary>
    /// A dictionary whose indexer gives a default value for a key it doesn't hold, instead of
    /// throwing; bindings such as "ChildrenDictionary[Name]" then show nothing for rows without that
    /// entry.
    /// </summary>
    public class DefaultableDictionary<TKey, TValue>
    {
        private readonly IDictionary<TKey, TValue> dictionary;
        private readonly TValue defaultValue;

        public DefaultableDictionary(IDictionary<TKey, TValue> dictionary, TValue defaultValue)
        {
            this.dictionary = dictionary;
            this.defaultValue = defaultValue;
        }

        public TValue this[TKey key]
        {
            get
            {
                TValue value;
                return dictionary.TryGetValue(key, out value) ? value : defaultValue;
            }
        }
    }
}
