/*
 * GET request to the reg path that sends only the inherited gate and region fields.
 */
using VelraTro.Model;
using VelraTro.Security.Model;
using System.ComponentModel.DataAnnotations;

namespace VelraTro.Security.Upstream.AlmeVex.Request
{
    [GetRequest("/api/ElectronicCouplet/reg", "application/json")]
    public class RegistryRequest : GetBaseRequest, IRequest
    {
    }
}
