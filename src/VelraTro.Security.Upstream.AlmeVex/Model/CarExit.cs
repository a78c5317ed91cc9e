/*
 * Exit record for this upstream. The private key and raw region code are kept out of JSON, and the
 * code is split into a type and a number for the signing text.
 */
using VelraTro.Security.Model;
using Newtonsoft.Json;
using System;

namespace VelraTro.Security.Upstream.AlmeVex.Model
{
    public class CarExit : VelraTro.Security.Model.CarExit, IBaseInfo
    {
        [NotParameter, JsonIgnore]
        public virtual string PrivateKey { get; set; }

        [NotParameter, JsonIgnore]
        public override string RegionCode { get => base.RegionCode; set => base.RegionCode = value; }

        /// <summary>
        /// The code is split on ASCII or full-width commas, with empty pieces dropped: "2,A7" gives
        /// RegionType 2 and RegionNo "A7". Fewer than two pieces makes RegionNo throw.
        /// </summary>
        public int RegionType => RegionCode.Split(new[] { ',', '，' }, StringSplitOptions.RemoveEmptyEntries)[0].ToInt();

        public string RegionNo => RegionCode.Split(new[] { ',', '，' }, StringSplitOptions.RemoveEmptyEntries)[1];

        [NotParameter, JsonIgnore]
        public virtual string Md5OpenText => $"{VehicleNo}{RegionType}{RegionNo}{PrivateKey}";
    }
}
