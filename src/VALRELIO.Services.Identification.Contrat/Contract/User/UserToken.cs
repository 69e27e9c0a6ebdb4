/*
 * Serializable implementation of the user token, holding identity, language, data source, service
 * and server fields. Every field type must be serializable, which is why its details use
 * SerializableDictionary instead of a plain Dictionary. The details start as an empty dictionary,
 * so readers can add to it without a null check.
 */
using System;

namespace VALRELIO.Services.Identification.User
{
    /// <summary>
    /// 用户令牌
    /// </summary>
    [Serializable]
    public class UserToken : IUserToken
    {
        public string UserID { get; set; }

        public string UserCode { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// 扩展属性，不为 null
        /// </summary>
        public SerializableDictionary<string, string> UserDetails { get; set; } = new SerializableDictionary<string, string>();

        public string TokenID { get; set; }

        public int LangID { get; set; }

        public string DataSourceType { get; set; }

        public string Service { get; set; }

        public string ServerType { get; set; }

        public string MasterTokenID { get; set; }
    }
}
