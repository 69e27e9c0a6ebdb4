namespace VALRELIO.Services.Identification.Context
{
    /// <summary>
    /// 组织上下文
    /// </summary>
    public static class OrgContext
    {
        /// <summary>
        /// 组织上下文加载器，由宿主应用（组织模块）设置，之前为 null
        /// </summary>
        public static IOrgContextLoader OrgContextLoader { get; set; }
    }
}
