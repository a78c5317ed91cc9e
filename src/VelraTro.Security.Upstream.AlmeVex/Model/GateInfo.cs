/*
 * Carries a gate's number, type and region code as plain settable properties.
 */
namespace VelraTro.Security.Upstream.AlmeVex.Model
{
    /// <summary>
    /// 闸机信息
    /// </summary>
    public class GateInfo
    {
        public string GateNo { get; set; }

        public int GateType { get; set; }

        public string RegionCode { get; set; }
    }
}
