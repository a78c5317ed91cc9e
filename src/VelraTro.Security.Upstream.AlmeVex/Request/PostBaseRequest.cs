/*
 * Base for POST requests that wrap one payload. Md5Info hashes the payload's Md5OpenText and
 * uppercases the result, so BaseInfo must be set before Md5Info is read.
 */
using VelraTro.Common.DEncrypt;
using VelraTro.Model;
using VelraTro.Security.Model;
using VelraTro.Security.Upstream.AlmeVex.Model;

namespace VelraTro.Security.Upstream.AlmeVex.Request
{
    public abstract class PostBaseRequest<TBaseInfo> : RequestBase, IRequest
        where TBaseInfo : IBaseInfo
    {
        [NotParameter]
        public override System.Uri EndPointBaseUri { get; set; }

        public string Md5Info => Common.DEncrypt.MD5.Encrypt(BaseInfo.Md5OpenText).ToUpper();

        public TBaseInfo BaseInfo { get; set; }
    }
}
