namespace VelraTro.Security.Upstream.AlmeVex
{
    public static class GateSearch
    {
        /// <summary>
        /// AlmeVex 平台颁发给本接入方的授权码，由宿主启动时按设置 AlmeVex:AuthKey 赋值
        /// </summary>
        public static string AuthKey { get; set; }
    }
}
