/*
 * POSTs a Replenish payload and its MD5 digest to the vpids path.
 */
using VelraTro.Security.Upstream.AlmeVex.Model;

namespace VelraTro.Security.Upstream.AlmeVex.Request
{
    [PostRequest("/api/ElectronicCouplet/vpids", "application/json")]
    public class CarReplenishRequest : PostBaseRequest<Replenish>
    {
    }
}
