namespace VALRELIO.Services.Identification.User
{
    /// <summary>
    /// 用户数据接口
    /// </summary>
    public interface IUserData
    {
        /// <summary>
        /// 用戶ID
        /// </summary>
        string UserID { get; set; }

        /// <summary>
        /// 登录名
        /// </summary>
        string UserCode { get; set; }

        /// <summary>
        /// 真实姓名
        /// </summary>
        string UserName { get; set; }

        /// <summary>
        /// 扩展属性
        /// </summary>
        SerializableDictionary<string, string> UserDetails { get; set; }
    }
}
