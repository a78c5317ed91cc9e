/*
 * POSTs a CarOrGatePhoto payload and its MD5 digest to the viu path.
 */
using VelraTro.Security.Upstream.AlmeVex.Model;

namespace VelraTro.Security.Upstream.AlmeVex.Request
{
    [PostRequest("/api/ElectronicCouplet/viu", "application/json")]
    public class CarOrGatePhotoRequest : PostBaseRequest<CarOrGatePhoto>
    {
    }
}
