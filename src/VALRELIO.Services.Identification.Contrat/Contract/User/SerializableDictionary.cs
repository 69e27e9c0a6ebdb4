/*
 * Dictionary subtype marked Serializable, so user details can be serialized together with the
 * token that owns them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VALRELIO.Services.Identification.User
{
    /// <summary>
    /// 可序列化的字典
    /// </summary>
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public SerializableDictionary()
        {
        }

        public SerializableDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary)
        {
        }

        /// <summary>
        /// Binary deserialization calls this constructor, and the base constructor rebuilds the
        /// entries from the serialization info.
        /// </summary>
        protected SerializableDictionary(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
