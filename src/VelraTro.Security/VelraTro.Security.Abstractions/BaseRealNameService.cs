/*
 * Abstract base for a real-name attendance upstream. Subclasses implement device binding,
 * personnel queries and attendance pushes, and the base adds the publishing of each record's push
 * result on one fixed topic. The message pairs the record's Id and gate Sn with the upstream code,
 * message and success flag, so consumers can match a result to its record. Platform.CreateProvider
 * builds subclasses through ActivatorUtilities, which supplies the three constructor services.
 */
using VelraTro.CAP;
using VelraTro.Model;
using VelraTro.Security.Model.Labor;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace VelraTro.Security.Abstractions
{
    /// <summary>
    /// 实名制上游平台
    /// </summary>
    public abstract class BaseRealNameService
    {
        /// <summary>
        /// 考勤推送结果的消息主题
        /// </summary>
        private const string AttendResultTopic = "VelraTro.Security.RealName.AttendResult";

        private readonly ICapPublisher _capPublisher;

        protected BaseRealNameService(ICapPublisher capPublisher, IWebHostEnvironment env, ILoggerFactory loggerFactory)
        {
            _capPublisher = capPublisher;
        }

        public abstract Task<bool> BindDeviceAsync(BindDeviceRequest request, AuthInfo auth);

        public abstract Task<PagedList<Personnel>> GetAllUsersAsync(string deviceSn, int page, AuthInfo auth);

        public abstract Task<EmployeeChanges> GetUsersAsync(string deviceSn, DateTime lastModifyTime, AuthInfo auth);

        public abstract Task<bool> PushAttendAsync(AttendanceItem item, AuthInfo auth);

        /// <summary>
        /// 发布一条考勤记录的推送结果
        /// </summary>
        protected Task SyncWriteResult(UpstreamResult result, AttendanceItem item)
        {
            // An anonymous object is published, so consumers see these five fields by name. Both
            // result and item are dereferenced and must not be null.
            return _capPublisher.PublishAsync(AttendResultTopic, new { item.Id, item.Sn, result.Code, result.Message, result.IsSuccessful });
        }
    }
}
