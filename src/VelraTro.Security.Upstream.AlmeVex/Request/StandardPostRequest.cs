/*
 * On first use of each closed generic type, the static constructor copies TRequest's
 * PostRequestAttribute onto it through TypeDescriptor, so descriptor-based lookups, not plain
 * reflection, find TRequest's endpoint.
 */
using VelraTro.Security.Upstream.AlmeVex.Model;
using System.ComponentModel;

namespace VelraTro.Security.Upstream.AlmeVex.Request
{
    /// <summary>
    /// 发送到 TRequest 所标注的接口
    /// </summary>
    public class StandardPostRequest<TRequest, TBaseInfo> : PostBaseRequest<TBaseInfo>
        where TRequest : PostBaseRequest<TBaseInfo>
        where TBaseInfo : IBaseInfo
    {
        static StandardPostRequest()
        {
            TypeDescriptor.AddAttributes(typeof(StandardPostRequest<TRequest, TBaseInfo>), System.Attribute.GetCustomAttributes(typeof(TRequest), typeof(PostRequestAttribute)));
        }
    }
}
