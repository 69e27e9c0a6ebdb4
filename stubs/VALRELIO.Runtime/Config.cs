// 替身（stand-in）：VALRELIO 运行时的配置组件（VALRELIO.Runtime.Config 等），只含 LoginHandler 与 DefaultAuthenticationProvider 调用的成员。
// 系统配置取自站点根目录的 biz.config（<configuration><appSettings><add key="" value=""/>），每次读取。
using System;
using System.Configuration;
using System.IO;
using System.Xml;
using VALRELIO.Runtime.Common.Configuration.File;

namespace VALRELIO.Runtime.Config
{
    /// <summary>
    /// 配置管理器
    /// </summary>
    public static class VALRELIOConfigurationManager
    {
        /// <summary>
        /// 是否集成（单点由 Integration 处理），宿主设置，默认 false
        /// </summary>
        public static bool IsIntegration { get; set; }

        public static T GetSection<T>() where T : new()
        {
            return new T();
        }
    }
}

namespace VALRELIO.Runtime.Config.Runtime
{
    /// <summary>
    /// 系统配置节：biz.config 的 appSettings
    /// </summary>
    public class SystemConfigSection
    {
        public SystemConfigSection()
        {
            AppSettings = new KeyValueCollection();
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "biz.config");
            if (File.Exists(path))
            {
                var doc = new XmlDocument();
                doc.Load(path);
                foreach (XmlElement add in doc.SelectNodes("/configuration/appSettings/add"))
                {
                    AppSettings.Add(add.GetAttribute("key"), add.GetAttribute("value"));
                }
            }
        }

        public KeyValueCollection AppSettings { get; private set; }
    }
}

namespace VALRELIO.Runtime.Common.Configuration.File
{
    /// <summary>
    /// 键值集合
    /// </summary>
    public class KeyValueCollection : KeyValueConfigurationCollection
    {
        public bool Contains(string key)
        {
            return this[key] != null;
        }
    }
}
