namespace VALRELIO.Services.Identification.Context
{
    /// <summary>
    /// 组织上下文加载器
    /// </summary>
    public interface IOrgContextLoader
    {
        /// <summary>
        /// 由登录名取得用户ID
        /// </summary>
        long GetUserIdByUserCode(string userCode);
    }
}
