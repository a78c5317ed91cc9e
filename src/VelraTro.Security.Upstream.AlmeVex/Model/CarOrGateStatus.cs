/*
 * Gate status record for this upstream. Its signing text joins the gate number, status, UpdateTime
 * as yyyy-MM-dd HH:mm:ss and the private key with no separators, so field order matters.
 */
using VelraTro.Security.Model;
using Newtonsoft.Json;

namespace VelraTro.Security.Upstream.AlmeVex.Model
{
    public class CarOrGateStatus : VelraTro.Security.Model.CarOrGateStatus, IBaseInfo
    {
        [NotParameter, JsonIgnore]
        public virtual string PrivateKey { get; set; }

        [NotParameter, JsonIgnore]
        public override string RegionCode { get => base.RegionCode; set => base.RegionCode = value; }

        [NotParameter, JsonIgnore]
        public virtual string Md5OpenText => $"{GateNo}{Status}{UpdateTime.ToString(@"yyyy-MM-dd HH:mm:ss")}{PrivateKey}";
    }
}
