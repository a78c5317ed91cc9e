/*
 * Request and result shapes exchanged with upstream platforms. AuthInfo gives the endpoint a call
 * is sent to; the example fills it from the AlmeVex:EndPoint setting and passes one instance to
 * every job. The example reads the three request types from its request file. UpstreamResult is
 * the per-record outcome that a real-name service publishes.
 */
using System;

namespace VelraTro.Security
{
    /// <summary>
    /// 上游平台的接入信息
    /// </summary>
    public class AuthInfo
    {
        public string EndPoint { get; set; }
    }

    public class UpstreamResult
    {
        public string Code { get; set; }

        public string Message { get; set; }

        public bool IsSuccessful { get; set; }
    }

    /// <summary>
    /// 设施类型
    /// </summary>
    public static class FacilityType
    {
        /// <summary>
        /// Zero is the default of an unset int, so an InOrOut missing from JSON reads as Unknown
        /// rather than as entrance or exit.
        /// </summary>
        public const int Unknown = 0;

        /// <summary>
        /// 入口
        /// </summary>
        public const int Entrance = 1;

        /// <summary>
        /// 出口
        /// </summary>
        public const int Exit = 2;
    }

    /// <summary>
    /// 绑定设备
    /// </summary>
    public class BindDeviceRequest
    {
        public string ProjectNumber { get; set; }

        public string ProjectOutId { get; set; }

        public string Floor { get; set; }

        public string TenantNumber { get; set; }

        public string SystemCode { get; set; }

        public string SystemCode2 { get; set; }

        public string Channel { get; set; }

        public string IP { get; set; }

        public string ChannelOutId { get; set; }

        public string EndPointId { get; set; }

        public string Sn { get; set; }

        public string RegionCode { get; set; }

        public string EngineeringUri { get; set; }
    }

    /// <summary>
    /// 车辆进出场
    /// </summary>
    public class PushVehicleItemRequest
    {
        public long Id { get; set; }

        public string Channel { get; set; }

        /// <summary>
        /// 进出场，见 FacilityType
        /// </summary>
        public int InOrOut { get; set; }

        public string License { get; set; }

        public int Color { get; set; }

        public string ProjectOutId { get; set; }

        public int LiftType { get; set; }

        /// <summary>
        /// The example reads request files with Newtonsoft's default settings, not
        /// JsonDateTimeConverter, so this date follows the library's default parsing.
        /// </summary>
        public DateTime LiftTime { get; set; }

        public string VehicleHeadName { get; set; }

        public string VehicleBodyName { get; set; }
    }

    /// <summary>
    /// 道闸状态
    /// </summary>
    public class PushParkStatusRequest
    {
        public string Channel { get; set; }

        public int InOrOut { get; set; }

        public string ProjectOutId { get; set; }

        public int Status { get; set; }

        public DateTime UpdateTime { get; set; }
    }

    /// <summary>
    /// 停车场信息
    /// </summary>
    public class B_Park_Info_Entity
    {
        /// <summary>
        /// Snake_case names are kept because serialization uses property names as they are;
        /// renaming one changes the field that BasicBindRequest sends.
        /// </summary>
        public string smart_device_sn { get; set; }

        public string park_zone_code { get; set; }

        public string smart_sta_channel_type { get; set; }

        public string username { get; set; }

        public string u_password { get; set; }

        public string admin_password { get; set; }

        public string remark { get; set; }

        public string smart_stage_ip { get; set; }

        public string ctrl_code { get; set; }

        public string ctrl_name { get; set; }
    }
}
