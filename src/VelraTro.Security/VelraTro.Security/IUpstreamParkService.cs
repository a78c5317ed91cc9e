using System.Threading.Tasks;

namespace VelraTro.Security
{
    /// <summary>
    /// 上游停车平台
    /// </summary>
    public interface IUpstreamParkService
    {
        /// <summary>
        /// 绑定设备
        /// </summary>
        Task<bool> BindDeviceAsync(BindDeviceRequest request, AuthInfo auth);

        /// <summary>
        /// 推送车辆进出场
        /// </summary>
        Task<UpstreamResult> PushVehicleAsync(PushVehicleItemRequest request, AuthInfo auth);

        /// <summary>
        /// 推送道闸状态
        /// </summary>
        Task<bool> UpdateStatusAsync(PushParkStatusRequest request, AuthInfo auth);
    }
}
