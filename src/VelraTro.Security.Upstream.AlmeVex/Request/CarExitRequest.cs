/*
 * POSTs a CarExit payload and its MD5 digest to the exdu path.
 */
using VelraTro.Security.Upstream.AlmeVex.Model;

namespace VelraTro.Security.Upstream.AlmeVex.Request
{
    [PostRequest("/api/ElectronicCouplet/exdu", "application/json")]
    public class CarExitRequest : PostBaseRequest<CarExit>
    {
    }
}
