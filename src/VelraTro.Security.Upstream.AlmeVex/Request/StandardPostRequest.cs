using VelraTro.Security.Upstream.AlmeVex.Model;
using System.ComponentModel;

namespace VelraTro.Security.Upstream.AlmeVex.Request
{
    /// <summary>
    /// 发送到 TReques 所标注的接口
    /// </summary>
    public class StandardPostRequest<TReques, TBaseInfo> : PostBaseRequest<TBaseInfo>
        where TReques : PostBaseRequest<TBaseInfo>
        where TBaseInfo : IBaseInfo
    {
        static StandardPostRequest()
        {
            TypeDescriptor.AddAttributes(typeof(StandardPostRequest<TReques, TBaseInfo>), System.Attribute.GetCustomAttributes(typeof(TReques), typeof(PostRequestAttribute)));
        }
    }
}
