/*
 * Describes the user kept in a session context: identity fields, language ID, extra details as
 * string pairs, and the token, data source, service, server type and master token fields.
 */
using System.Collections.Generic;

namespace VALRELIO.Services.Identification.User
{
    /// <summary>
    /// 上下文用户标记接口，会话上下文中保存的用户
    /// </summary>
    public interface IContextUserToken
    {
        string UserID { get; set; }

        string UserCode { get; set; }

        string UserName { get; set; }

        int LangID { get; set; }

        /// <summary>
        /// 扩展属性
        /// </summary>
        Dictionary<string, string> UserDetails { get; set; }

        string TokenID { get; set; }

        string DataSourceType { get; set; }

        string Service { get; set; }

        string ServerType { get; set; }

        string MasterTokenID { get; set; }
    }
}
