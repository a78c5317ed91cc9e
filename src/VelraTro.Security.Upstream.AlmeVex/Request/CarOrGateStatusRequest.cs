/*
 * POSTs a CarOrGateStatus payload and its MD5 digest to the ugs path.
 */
using VelraTro.Security.Upstream.AlmeVex.Model;

namespace VelraTro.Security.Upstream.AlmeVex.Request
{
    [PostRequest("/api/ElectronicCouplet/ugs", "application/json")]
    public class CarOrGateStatusRequest : PostBaseRequest<CarOrGateStatus>
    {
    }
}
