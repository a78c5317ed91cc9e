/*
 * GET request to the gsk path that sends the gate and region fields plus an AuthorizeInfo payload.
 */
using VelraTro.Model;
using VelraTro.Security.Model;
using System.ComponentModel.DataAnnotations;

namespace VelraTro.Security.Upstream.AlmeVex.Request
{
    [GetRequest("/api/ElectronicCouplet/gsk", "application/json")]
    public class AuthorizeRequest : GetBaseRequest, IRequest
    {
        public Model.AuthorizeInfo BaseInfo { get; set; }
    }
}
