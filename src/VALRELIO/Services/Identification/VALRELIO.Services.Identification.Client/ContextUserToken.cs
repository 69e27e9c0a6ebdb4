/*
 * Carries one user's identity for the identification client: user id, login code, display name,
 * language, token ids, server and data-source fields, ticket and token times, and free-form user
 * details. It can be filled by object initializer, as LoginHandler does for debug login. It can
 * also be copied from an existing IUserToken or IContextUserToken, as RefreshSessionHandler does
 * before a handshake. The details live in two separate maps, one behind
 * IContextUserToken.UserDetails and one behind IUserData.UserDetails. Nothing copies between them,
 * so which map holds data depends on the constructor or setter used.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Services.Identification.User;

namespace VALRELIO.Services.Identification.Client
{
    /// <summary>
    /// 上下文用户标记，用于标识CA/GC的标识对象--IDU
    /// </summary>
    [Serializable]
    public class ContextUserToken : IContextUserToken, IUserToken, IUserData
    {
        /// <summary>
        /// Leaves every property at its default and both detail maps empty, as created by the field
        /// initializers.
        /// </summary>
        public ContextUserToken()
        {

        }
        /// <summary>
        /// 用户数据接口-UserDetails
        /// </summary>
        Dictionary<string, string> _iContextUserTokenUserDetials = new Dictionary<string, string>();
        /// <summary>
        /// Backs IUserData.UserDetails and is separate from the map above, so details stored
        /// through one interface are not visible through the other.
        /// </summary>
        SerializableDictionary<string, string> _iUserTokenUserDetials = new SerializableDictionary<string, string>();

        /// <summary>
        /// 构建上下文用户标记对象并初始化属性
        /// </summary>
        public ContextUserToken(IUserToken token)
        {
            UserID = token.UserID;
            UserCode = token.UserCode;
            UserName = token.UserName;
            LangID = token.LangID;
            // The details are copied into a new map, so later changes to the source token's
            // details do not reach this object, and the IUserData map stays empty. A null
            // UserDetails makes the Dictionary constructor throw ArgumentNullException.
            _iContextUserTokenUserDetials = new Dictionary<string, string>(token.UserDetails);
            TokenID = token.TokenID;
            DataSourceType = token.DataSourceType;
            Service = token.Service;
            ServerType = token.ServerType;
            MasterTokenID = token.MasterTokenID;
        }

        /// <summary>
        /// 构建上下文用户标记对象并初始化属性
        /// </summary>
        public ContextUserToken(IContextUserToken token)
        {
            UserID = token.UserID;
            UserCode = token.UserCode;
            UserName = token.UserName;
            LangID = token.LangID;
            // This overload fills the IUserData map instead and leaves the IContextUserToken map
            // empty.
            _iUserTokenUserDetials = new SerializableDictionary<string, string>(token.UserDetails);
            TokenID = token.TokenID;
            DataSourceType = token.DataSourceType;
            Service = token.Service;
            ServerType = token.ServerType;
            MasterTokenID = token.MasterTokenID;
        }
        /// <summary>
        /// 原登录名
        /// </summary>
        public string OldUserCode { get; set; }

        #region IContextUserToken 成员

        /// <summary>
        /// 数据类型
        /// </summary>
        public string DataSourceType { get; set; }

        /// <summary>
        /// 服务器类型
        /// </summary>
        public string ServerType { get; set; }

        #endregion

        #region IContextUserToken 成员

        public int LangID { get; set; }

        #endregion

        #region IUserToken 成员

        /// <summary>
        /// 客户GUID
        /// </summary>
        public string TokenID { get; set; }

        #endregion

        #region IUserData 成员

        /// <summary>
        /// 用戶ID
        /// </summary>
        public string UserID { get; set; }

        /// <summary>
        /// 登录名
        /// </summary>
        public string UserCode { get; set; }

        /// <summary>
        /// 真实姓名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 扩展属性
        /// </summary>
        Dictionary<string, string> IContextUserToken.UserDetails
        {
            get
            {
                // Returns the live map, so callers that add entries change this token directly.
                return _iContextUserTokenUserDetials;
            }
            set
            {
                // Clearing first empties the old map for anyone still holding it from the getter,
                // and then a copy of value replaces it, so value itself is not kept. A null value
                // throws from the copy after the old entries are already gone.
                _iContextUserTokenUserDetials.Clear();
                _iContextUserTokenUserDetials = new Dictionary<string, string>(value);
            }
        }

        /// <summary>
        /// IUserData接口 扩展属性
        /// </summary>
        SerializableDictionary<string, string> IUserData.UserDetails
        {
            get
            {
                return _iUserTokenUserDetials;
            }
            set
            {
                // Same clear-then-copy pattern as the IContextUserToken setter, applied to the
                // serializable map.
                _iUserTokenUserDetials.Clear();
                _iUserTokenUserDetials = new SerializableDictionary<string, string>(value);
            }
        }

        #endregion
        /// <summary>
        /// 主客户GUID
        /// </summary>
        public string MasterTokenID { get; set; }
        /// <summary>
        /// 服务器名称
        /// </summary>
        public string Service { get; set; }

        public string TicketString { get; set; }

        /// <summary>
        /// Ticket超时时间
        /// </summary>
        public DateTime TicketTimeOut { get; set; }

        /// <summary>
        /// 客户令牌激活时间
        /// </summary>
        public DateTime TokenActivateTime { get; set; }

        /// <summary>
        /// 客户令牌超时时间
        /// </summary>
        public DateTime TokenTimeOut { get; set; }

        /// <summary>
        /// 客户Token超时分钟数
        /// </summary>
        public int TimeoutMinutes { get; set; }
    }
}
