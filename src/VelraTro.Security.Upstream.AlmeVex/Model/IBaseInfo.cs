namespace VelraTro.Security.Upstream.AlmeVex.Model
{
    /// <summary>
    /// 需签名的业务数据
    /// </summary>
    public interface IBaseInfo
    {
        /// <summary>
        /// 闸机秘钥
        /// </summary>
        string PrivateKey { get; set; }

        /// <summary>
        /// 参与 MD5 签名的明文，含秘钥
        /// </summary>
        string Md5OpenText { get; }
    }
}
