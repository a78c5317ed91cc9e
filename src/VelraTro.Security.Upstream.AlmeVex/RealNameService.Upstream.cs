/*
 * Connects attendance gates to an upstream platform over HTTP. BindDeviceAsync registers a gate
 * with one GET. PushAttendAsync posts an enter/exit record and then a photo, each through
 * RequestServerAsync, which first gets the gate's private key from GetPrivateKeyAsync (cache
 * first, then an upstream GET) and throws when a call fails. PushAttendAsync catches those
 * exceptions and hands its UpstreamResult to SyncWriteResult on every path. The two user listing
 * methods return null results.
 */
using VelraTro.CAP;
using VelraTro.Common.DEncrypt;
using VelraTro.Model;
using VelraTro.Security.Abstractions;
using VelraTro.Security.Model.Labor;
using VelraTro.Security.Upstream.AlmeVex.Model;
using VelraTro.Security.Upstream.AlmeVex.Request;
using VelraTro.Security.Upstream.AlmeVex.Response;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Caching;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Threading.Tasks;

namespace VelraTro.Security.Upstream.AlmeVex
{
    [Description("示例上游平台"), Provider("AlmeVex")]
    public class RealNameService : BaseRealNameService
    {
        private readonly IHttpClientFactory _clientFactory;
        private readonly IServiceProvider _service;
        private readonly ILogger _logger;
        private readonly ICache _cache;

        private static JsonSerializerSettings _jsonSettings;

        /// <summary>
        /// The settings are built on first access and the same instance is reused afterwards.
        /// </summary>
        private static JsonSerializerSettings JsonSettings
        {
            get
            {
                if (_jsonSettings is null)
                {
                    _jsonSettings = new JsonSerializerSettings
                    {
                        Formatting = Formatting.None,
                        TypeNameHandling = TypeNameHandling.None,
                        MissingMemberHandling = MissingMemberHandling.Ignore,
                        DateTimeZoneHandling = DateTimeZoneHandling.Local,
                    };
                    _jsonSettings.Converters.Add(new JsonDateTimeConverter());
                }

                return _jsonSettings;
            }
        }

        private readonly ICapPublisher _capPublisher;

        public RealNameService(
            IHttpClientFactory clientFactory,
            IServiceProvider service,
            ICapPublisher capPublisher,
            IWebHostEnvironment env,
            ICache cache,
            ILoggerFactory loggerFactory
            )
            : base(capPublisher, env, loggerFactory)
        {
            _clientFactory = clientFactory;
            _service = service;
            _logger = loggerFactory.CreateLogger<RealNameService>();
            _cache = cache;
            _capPublisher = capPublisher;
        }

        /// <summary>
        /// 绑定设备(闸机)
        /// </summary>
        /// <param name="request"></param>
        /// <param name="auth"></param>
        /// <returns></returns>
        public async override Task<bool> BindDeviceAsync(BindDeviceRequest request, AuthInfo auth)
        {
            // The HTTP client is named by the region code, so clients are set up per region.
            var client = _clientFactory.CreateClient(request.RegionCode);

            // 登记工点
            var regRequest = new RegistryRequest
            {
                GateNo = request.Sn,
                GateType = 3, // 启闭机，终端称为闸机
                RegionNo = request.RegionCode.Split(',', '，')[1]
            };
            // RegionNo comes from a Split without RemoveEmptyEntries, so in "2,,A01" index 1 is
            // the empty string and not "A01".
            var regResponse = await client.DoGetAsync<RegistryRequest, Response<string>>(regRequest, auth.EndPoint);

            // A missing or unsuccessful response is logged and thrown as HttpRequestException, so
            // callers never see a false return.
            if (regResponse.HasVal() && regResponse.IsSuccessful) return true;

            var error = $"登记工点错误。IP: {request.EngineeringUri}, Code: {regResponse.Code}, Message: {regResponse.Message}";
            _logger.LogError(error);
            throw new HttpRequestException(error);
        }

        /// <summary>
        /// This upstream offers no user listing, so a completed task with a null page is returned.
        /// </summary>
        public override Task<PagedList<Personnel>> GetAllUsersAsync(string deviceSn, int page, AuthInfo auth)
        {
            return Task.FromResult((PagedList<Personnel>)null);
        }

        public override Task<EmployeeChanges> GetUsersAsync(string deviceSn, DateTime lastModifyTime, AuthInfo auth)
        {
            return Task.FromResult((EmployeeChanges)null);
        }

        /// <summary>
        /// 推送设备考勤记录
        /// </summary>
        /// <param name="item"></param>
        /// <param name="auth"></param>
        /// <returns></returns>
        public async override Task<bool> PushAttendAsync(AttendanceItem item, AuthInfo auth)
        {
            // Starts as a failure, so any path that records it without being set to success
            // reports failure.
            UpstreamResult result = new UpstreamResult()
            {
                Code = "00001",
                Message = "请求失败",
                IsSuccessful = false
            };
            string msg = "请求失败";

            try
            {
                // Even Status maps to 1 (in) and odd Status maps to 2 (out); for example, Status 4
                // gives 1 and Status 7 gives 2.
                var direction = item.Status % 2 + 1; // 偶数进，奇数出

                // 推送进出场数据
                var gateInfo = new GateInfo
                {
                    GateNo = item.Sn,
                    GateType = 3, // 启闭机，终端称为闸机
                    RegionCode = item.OrgId
                };
                var egRequest = new GateEnterExit
                {
                    RecordId = item.Id.ToString(),
                    GateNo = item.Sn,
                    PersonType = 1, // 1、员工 2、访客 3、车辆 4、业主 99、其他
                    PersonID = item.IDNum,
                    PersonName = item.Name,
                    Direction = direction, // 0 人脸采集 1 进 2出
                    PassTime = item.Time,
                    RegionCode = item.OrgId
                };
                // The gate details carry the gate number and the OrgId region code that
                // RequestServerAsync needs to get the private key and choose the HTTP client.
                var egResponse = await RequestServerAsync<GateEnterExitRequest, GateEnterExit>(egRequest, gateInfo, auth.EndPoint);

                if (null == egResponse)
                {
                    // 接口不成功，记录数据
                    await SyncWriteResult(result, item);
                    return result.IsSuccessful;
                }

                if (egResponse.HasVal() && egResponse.IsSuccessful)
                {
                    // Only a successful enter/exit push goes on to the photo step, and the
                    // upstream code and message are kept in the result.
                    result.Code = egResponse.Code;
                    result.Message = egResponse.Message;
                    result.IsSuccessful = true; // 请求成功
                }
                else
                {
                    result.Code = egResponse.Code;
                    result.Message = egResponse.Message;
                    result.IsSuccessful = false; // 请求失败

                    // 提交数据
                    await SyncWriteResult(result, item);
                    return result.IsSuccessful;
                }

                // 推送图像
                var imageInfo = new CarOrGatePhoto
                {
                    RecordId = item.Id.ToString(),
                    GateNo = item.Sn, // 闸机编号
                    ImgName = string.IsNullOrWhiteSpace(item.FileName) ? $"{item.Id}.jpg" : item.FileName, // 图片名称
                    ImgData = item.FileData, // 图片信息
                    ImgType = 3, // 1、入场 2、出场 3、闸机
                    RegionCode = item.OrgId, // 业务系统中工地编号
                    TakeTime = item.Time
                };

                // An exception here, including a rejected photo from RequestServerAsync, falls
                // into the catch and replaces the successful enter/exit result with a failure.
                var cpResponse = await RequestServerAsync<CarOrGatePhotoRequest, CarOrGatePhoto>(imageInfo, gateInfo, auth.EndPoint);

                if (cpResponse.HasVal() && !cpResponse.IsSuccessful)
                {
                    // On this path only the message is prefixed, and IsSuccessful stays true from
                    // the enter/exit step.
                    result.Message = $"考勤照片：{cpResponse.Message}";
                }

                // 提交数据
                await SyncWriteResult(result, item);
                return result.IsSuccessful;
            }
            catch (Exception ex)
            {
                // The exception message becomes the recorded message, so failures are stored with
                // code "00001" and are not rethrown.
                msg = ex.Message;
            }

            result = new UpstreamResult()
            {
                Code = "00001",
                Message = msg,
                IsSuccessful = false
            };
            await SyncWriteResult(result, item);
            return result.IsSuccessful;
        }

        /// <summary>
        /// 获取秘钥
        /// </summary>
        /// <param name="gate"></param>
        /// <param name="endPoint"></param>
        /// <param name="isNewGet"></param>
        /// <returns></returns>
        private async Task<string> GetPrivateKeyAsync(GateInfo gate, string endPoint, bool isNewGet = false)
        {
            //授权
            var request = new AuthorizeRequest()
            {
                GateNo = gate.GateNo,
                GateType = 3, // 启闭机，终端称为闸机
                RegionNo = gate.RegionCode.Split(',', '，')[1]
            };

            // One cache key per gate number, for example gate "G01" uses "G01_PrivateKey".
            string key = $"{request.GateNo}_PrivateKey";

            if (true == isNewGet)
            {
                // The key is cached under the gate number as its tag at the SetAsync call below,
                // and that is the tag discarded here before the cache is read.
                var disResult = await _cache.DiscardByTagAsync($"{request.GateNo}");
                _logger.LogInformation($"获取公钥，已刷新清理旧Key，结果为 {disResult}");
            }

            var privateKey = await _cache.GetAsync<string>(key);
            // A cached non-blank key skips the upstream authorization call entirely.
            if (!privateKey.IsNullOrWhiteSpace())
            {
                _logger.LogInformation($"获取公钥，已从缓存获取相应公钥 => {request.GateNo}");
                return privateKey;
            }

            var client = _clientFactory.CreateClient(gate.RegionCode);

            // The authorize request uses a GET against the same endpoint as the data pushes, and
            // the key is read from Content.
            var response = await client.DoGetAsync<AuthorizeRequest, Response<string>>(request, endPoint);

            if (response.HasVal() && response.IsSuccessful)
            {
                _logger.LogInformation($"获取公钥，已从接口获得相应公钥 => {request.GateNo}");
                // The key is cached for one day, so a gate authorizes upstream at most about once
                // a day unless a refresh is forced.
                var cacheResult = await _cache.SetAsync(key, response.Content, request.GateNo, TimeSpan.FromDays(1));
                _logger.LogInformation($"获取公钥，已将公钥保存至缓存 => Key:{key} / CacheResult:{cacheResult}");
                return response.Content;
            }
            else
            {
                // Failure is thrown instead of returned, so RequestServerAsync never posts without
                // a key.
                var error = $"闸机秘钥授权失败，GateSN: {gate.GateNo}, Code: {response.Code}, Message: {response.Message}";
                _logger.LogError(error);
                throw new HttpRequestException(error);
            }
        }

        /// <summary>
        /// 请求服务器
        /// </summary>
        /// <typeparam name="TRequest"></typeparam>
        /// <typeparam name="TBaseInfo"></typeparam>
        /// <param name="baseInfo"></param>
        /// <param name="gateInfo"></param>
        /// <param name="endPoint"></param>
        /// <returns></returns>
        private async Task<Response<string>> RequestServerAsync<TRequest, TBaseInfo>(TBaseInfo baseInfo, GateInfo gateInfo, string endPoint)
            where TRequest : PostBaseRequest<TBaseInfo>
            where TBaseInfo : IBaseInfo
        {
            // The generic CreateInstance needs a public parameterless constructor on TRequest, or
            // it throws at run time.
            var request = Activator.CreateInstance<TRequest>();
            request.BaseInfo = baseInfo;

            // 授权
            baseInfo.PrivateKey = await GetPrivateKeyAsync(gateInfo, endPoint);
            var client = _clientFactory.CreateClient(gateInfo.RegionCode);
            var response = await client.DoPostAsync<TRequest, Response<string>>(request, endPoint);

            // A missing or unsuccessful response leads to an exception, so callers get back only
            // successful responses.
            if (response.HasVal() && response.IsSuccessful) return response;

            var error = $"闸机请求失败，GateSN: {gateInfo.GateNo}, Code: {response.Code}, Message: {response.Message}";
            _logger.LogError(error);
            throw new HttpRequestException(error);
        }
    }
}
