using VelraTro.Model;
using VelraTro.Security.Model;
using Newtonsoft.Json;

namespace VelraTro.Security.Upstream.AlmeVex.Response
{
    /// <summary>
    /// Wraps the upstream reply code and message, and gets success from the code.
    /// </summary>
    public class Response : ResponseBase, IResponse
    {
        /// <summary>
        /// 响应码
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 提示信息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// summary 不需要参加计算
        /// </summary>
        [JsonIgnore]
        public override bool IsSuccessful => Code.ToInt() == 0 || Code.ToInt() == 100;
    }

    /// <summary>
    /// Adds the typed payload, for example the private key string read from Content in
    /// GetPrivateKeyAsync.
    /// </summary>
    public class Response<TData> : Response
    {
        /// <summary>
        /// 响应数据
        /// </summary>
        public TData Content { get; set; }
    }
}
