/*
 * Plain data records for car-park and gate events: vehicle entry and exit, photos, barrier status,
 * people passing gates and vehicle corrections. Each record has a virtual RegionCode that a
 * subclass can override. CarExit inherits every field of CarEntrance unchanged, so entry and exit
 * differ only by type. DataContractExtensions wraps Newtonsoft deserialization in a completed
 * task.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace VelraTro.Security.Model
{
    /// <summary>
    /// 车辆入场
    /// </summary>
    public class CarEntrance
    {
        public string RecordId { get; set; }

        public string GateNo { get; set; }

        public string VehicleNo { get; set; }

        public int PlateColor { get; set; }

        public virtual string RegionCode { get; set; }

        public int LiftType { get; set; }

        public DateTime LiftTime { get; set; }
    }

    /// <summary>
    /// 车辆出场
    /// </summary>
    public class CarExit : CarEntrance
    {
    }

    /// <summary>
    /// 车辆或闸机照片
    /// </summary>
    public class CarOrGatePhoto
    {
        public string RecordId { get; set; }

        public string GateNo { get; set; }

        public string ImgName { get; set; }

        /// <summary>
        /// Virtual like RegionCode, so a subclass can supply the image bytes differently.
        /// </summary>
        public virtual byte[] ImgData { get; set; }

        public int ImgType { get; set; }

        public virtual string RegionCode { get; set; }

        public DateTime TakeTime { get; set; }
    }

    /// <summary>
    /// 道闸状态
    /// </summary>
    public class CarOrGateStatus
    {
        public string GateNo { get; set; }

        public int Status { get; set; }

        public DateTime UpdateTime { get; set; }

        public virtual string RegionCode { get; set; }
    }

    /// <summary>
    /// 人员进出闸机
    /// </summary>
    public class GateEnterExit
    {
        public string RecordId { get; set; }

        public string GateNo { get; set; }

        public int PersonType { get; set; }

        public string PersonID { get; set; }

        public string PersonName { get; set; }

        public int Direction { get; set; }

        public DateTime PassTime { get; set; }

        public virtual string RegionCode { get; set; }
    }

    /// <summary>
    /// 车辆补录
    /// </summary>
    public class Replenish
    {
        public string VehicleNo { get; set; }

        public int Iostate { get; set; }

        public virtual string RegionCode { get; set; }
    }

    public static class DataContractExtensions
    {
        /// <summary>
        /// Runs synchronously, so invalid JSON throws before any task is returned instead of
        /// faulting the task.
        /// </summary>
        public static Task<T> DeserializeAsync<T>(string json) => Task.FromResult(JsonConvert.DeserializeObject<T>(json));
    }
}
