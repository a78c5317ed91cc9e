/*
 * Defines a POST bind request; HttpClientExtensions sends BaseInfo as the JSON body to the
 * endpoint plus this path.
 */
using VelraTro.Model;

namespace VelraTro.Security.Upstream.AlmeVex.Request
{
    [PostRequest("/api/ElectronicCouplet/bind", "application/json")]
    public class BasicBindRequest : RequestBase, IRequest
    {
        public B_Park_Info_Entity BaseInfo { get; set; }
    }
}
