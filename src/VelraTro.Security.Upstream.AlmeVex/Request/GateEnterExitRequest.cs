/*
 * POSTs a GateEnterExit payload and its MD5 digest to the endx path.
 */
using VelraTro.Security.Upstream.AlmeVex.Model;

namespace VelraTro.Security.Upstream.AlmeVex.Request
{
    [PostRequest("/api/ElectronicCouplet/endx", "application/json")]
    public class GateEnterExitRequest : PostBaseRequest<GateEnterExit>
    {
    }
}
