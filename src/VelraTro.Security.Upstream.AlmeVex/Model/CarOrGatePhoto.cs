/*
 * Photo record for this upstream. The key, region code and raw bytes are hidden from JSON, and the
 * image is sent instead as a base64 data URI under the name ImgData.
 */
using VelraTro.Security.Model;
using Newtonsoft.Json;

namespace VelraTro.Security.Upstream.AlmeVex.Model
{
    public class CarOrGatePhoto : VelraTro.Security.Model.CarOrGatePhoto, IBaseInfo
    {
        [NotParameter, JsonIgnore]
        public virtual string PrivateKey { get; set; }

        [NotParameter, JsonIgnore]
        public override string RegionCode { get => base.RegionCode; set => base.RegionCode = value; }

        [NotParameter, JsonIgnore]
        public virtual string Md5OpenText => $"{RecordId}{ImgType}{ImgName}{PrivateKey}";

        [NotParameter, JsonIgnore]
        public override byte[] ImgData { get; set; }

        [Body("ImgData")]
        [JsonProperty("ImgData")]
        public string ImgDataBase64String => (ImgData is null || ImgData.Length == 0) ? null : "data:image/jpeg;base64," + System.Convert.ToBase64String(ImgData);

    }
}
