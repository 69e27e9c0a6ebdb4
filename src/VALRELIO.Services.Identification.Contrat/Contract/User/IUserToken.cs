namespace VALRELIO.Services.Identification.User
{
    /// <summary>
    /// 用户令牌接口
    /// </summary>
    public interface IUserToken : IUserData
    {
        /// <summary>
        /// 客户GUID
        /// </summary>
        string TokenID { get; set; }

        int LangID { get; set; }

        /// <summary>
        /// 数据类型
        /// </summary>
        string DataSourceType { get; set; }

        /// <summary>
        /// 服务器名称
        /// </summary>
        string Service { get; set; }

        /// <summary>
        /// 服务器类型
        /// </summary>
        string ServerType { get; set; }

        /// <summary>
        /// 主客户GUID
        /// </summary>
        string MasterTokenID { get; set; }
    }
}
