/*
 * POSTs a CarEntrance payload and its MD5 digest to the endu path.
 */
using VelraTro.Security.Upstream.AlmeVex.Model;

namespace VelraTro.Security.Upstream.AlmeVex.Request
{
    [PostRequest("/api/ElectronicCouplet/endu", "application/json")]
    public class CarEntranceRequest : PostBaseRequest<CarEntrance>
    {
    }
}
