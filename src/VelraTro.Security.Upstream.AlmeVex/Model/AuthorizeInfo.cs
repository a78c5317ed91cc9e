/*
 * Holds the authorization data a car park supplies when it requests its key, as plain settable
 * properties.
 */
using System;

namespace VelraTro.Security.Upstream.AlmeVex.Model
{
    /// <summary>
    /// 停车场获取秘钥的授权信息
    /// </summary>
    public class AuthorizeInfo
    {
        public string Channel { get; set; }

        public string Action { get; set; }

        public string AuthKey { get; set; }

        public DateTime Time { get; set; }
    }
}
