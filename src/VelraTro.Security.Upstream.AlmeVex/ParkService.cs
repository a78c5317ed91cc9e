/*
 * Connects the host's upstream parking service contract to the AlmeVex HTTP API: it binds a
 * device, pushes vehicle entry and exit records with optional photos, and pushes gate status. Each
 * call takes a named client from the HTTP client factory, wraps its payload in a request object
 * with the endpoint, service provider and logger, and sends it with one shared set of JSON
 * settings. Gate-level calls first need a private key, which GetPrivateKeyAsync fetches through an
 * authorize request, decrypts and caches per region, gate and gate type. RequestServerAsync adds
 * the key and, on some failure codes, fetches a new key and resends once.
 */
using VelraTro.Model;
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
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace VelraTro.Security.Upstream.AlmeVex
{
    [Description("示例停车平台")]
    [Provider("AlmeVex")]
    public class ParkService : Security.IUpstreamParkService
    {
        #region Private Members

        /// <summary>
        /// Used as the named HttpClient key by every method here, so each outgoing call uses the
        /// client configuration registered under this name.
        /// </summary>
        internal const string ProviderName = "AlmeVex";

        private readonly IHttpClientFactory _clientFactory;
        private readonly IServiceProvider _service;
        private readonly ILogger _logger;
        private readonly ICache _cache;

        #endregion Private Members

        #region Property
        /// <summary>
        /// Static backing field, so the first instance to read JsonSettings builds the settings and
        /// every later instance reuses them.
        /// </summary>
        private static JsonSerializerSettings _jsonSettings;

        private readonly IWebHostEnvironment _env;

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
                        DateTimeZoneHandling = DateTimeZoneHandling.Local
                    };
                    // The custom date converter is added after the object initializer because
                    // Converters is a collection on the settings, not a settable property.
                    _jsonSettings.Converters.Add(new JsonDateTimeConverter());
                }
                return _jsonSettings;
            }
        }

        #endregion Property

        #region Construction and Destruction

        public ParkService(IHttpClientFactory clientFactory, IServiceProvider service, IWebHostEnvironment env, ICache cache, ILogger<ParkService> logger)
        {
            _clientFactory = clientFactory;
            _service = service;
            _logger = logger;
            _env = env;
            _cache = cache;
        }

        #endregion Construction and Destruction

        #region Public

        /// <summary>
        /// Builds a park info entity from the bind request and posts it without any private key;
        /// the result is true only when a response came back and it reports success.
        /// </summary>
        public async Task<bool> BindDeviceAsync(BindDeviceRequest request, AuthInfo auth)
        {
            var result = false;

            B_Park_Info_Entity parkInfo = new B_Park_Info_Entity
            {
                smart_device_sn = request.ProjectNumber,
                park_zone_code = request.ProjectOutId,
                smart_sta_channel_type = request.Floor,
                username = request.TenantNumber,
                u_password = request.SystemCode,
                admin_password = request.SystemCode2,
                remark = request.Channel,
                smart_stage_ip = request.IP,
                ctrl_code = request.ChannelOutId,
                ctrl_name = request.EndPointId,
            };

            using var client = _clientFactory.CreateClient(ProviderName);
            var apiRequest = new BasicBindRequest
            {
                EndPointBaseUri = new Uri(auth.EndPoint),
                BaseInfo = parkInfo,
                Service = _service,
                Logger = _logger,
            };
            var response = await client.ExecuteAsyc<Response<string>>(apiRequest, JsonSettings, false);

            // A missing response and an unsuccessful one both leave result false, so the caller
            // cannot tell a transport failure from a rejection.
            if (response.HasVal() && response.IsSuccessful) result = true;

            return result;
        }

        /// <summary>
        /// Sends at most one of an entry or an exit record, chosen by InOrOut, and then uploads
        /// head and body photos if names are given. An entry or exit failure returns at once, so no
        /// photos are sent after a rejection.
        /// </summary>
        public async Task<UpstreamResult> PushVehicleAsync(PushVehicleItemRequest request, AuthInfo auth)
        {
            // This default failure is returned unchanged when the request fails HasVal or when the
            // entry or exit call returns null.
            var result = new UpstreamResult()
            {
                Code = "00001",
                IsSuccessful = false,
                Message = "请求失败"
            };

            if (request.HasVal())
            {
                if (request.InOrOut == FacilityType.Unknown) result.Message = "未知进出场，不允许请求";

                var gate = new GateInfo
                {
                    GateNo = request.Channel,
                    GateType = request.InOrOut,
                    RegionCode = request.ProjectOutId
                };

                // 场内请求
                if (request.InOrOut == FacilityType.Entrance)
                {
                    var entrance = new CarEntrance
                    {
                        RecordId = request.Id.ToString(),
                        GateNo = request.Channel,
                        VehicleNo = request.License,
                        PlateColor = GetColor(request.Color),
                        RegionCode = request.ProjectOutId,
                        LiftType = request.LiftType,
                        LiftTime = request.LiftTime,
                    };

                    var response = await RequestServerAsync<CarEntranceRequest, CarEntrance>(entrance, gate, auth.EndPoint);
                    // A null response keeps the default "00001" failure instead of copying an
                    // upstream code and message.
                    if (response is null) return result;
                    if (response.HasVal() && response.IsSuccessful)
                    {
                        result.Code = response.Code;
                        result.Message = response.Message;
                        result.IsSuccessful = true;
                    }
                    else
                    {
                        // Rejection copies the upstream code and message and returns early, which
                        // skips both photo uploads.
                        result.Code = response.Code;
                        result.Message = response.Message;
                        result.IsSuccessful = false;
                        return result;
                    }
                }

                // 出场请求
                if (request.InOrOut == FacilityType.Exit)
                {
                    var exit = new CarExit
                    {
                        RecordId = request.Id.ToString(),
                        GateNo = request.Channel,
                        VehicleNo = request.License,
                        PlateColor = GetColor(request.Color),
                        RegionCode = request.ProjectOutId,
                        LiftType = request.LiftType,
                        LiftTime = request.LiftTime,
                    };

                    // Uses the same key lookup and retry path as entrance, with the CarExit
                    // payload and request type.
                    var response = await RequestServerAsync<CarExitRequest, CarExit>(exit, gate, auth.EndPoint);
                    if (response is null) return result;
                    if (response.HasVal() && response.IsSuccessful)
                    {
                        result.Code = response.Code;
                        result.Message = response.Message;
                        result.IsSuccessful = true;
                    }
                    else
                    {
                        result.Code = response.Code;
                        result.Message = response.Message;
                        result.IsSuccessful = false;
                        return result;
                    }
                }

                // 上传车头照片
                if (request.VehicleHeadName.HasVal())
                {
                    // ImgType 1 marks this as the head photo; the body photo below sends ImgType 2
                    // with the same record and gate.
                    var carImage = new CarOrGatePhoto
                    {
                        RecordId = request.Id.ToString(),
                        GateNo = request.Channel,
                        ImgName = request.VehicleHeadName,
                        ImgData = await ReadAllBytesAsync(request.VehicleHeadName),
                        ImgType = 1,
                        RegionCode = request.ProjectOutId,
                        TakeTime = request.LiftTime
                    };

                    var response = await RequestServerAsync<CarOrGatePhotoRequest, CarOrGatePhoto>(carImage, gate, auth.EndPoint);
                    // A photo failure only replaces Message and keeps IsSuccessful from the entry
                    // or exit step. If both photos fail, the body message overwrites the head
                    // message.
                    if (response.HasVal() && !response.IsSuccessful) result.Message = string.Concat("上传车头照片：", response.Message);
                }

                // 上传车身照片
                if (request.VehicleBodyName.HasVal())
                {
                    var carImage = new CarOrGatePhoto
                    {
                        RecordId = request.Id.ToString(),
                        GateNo = request.Channel,
                        ImgName = request.VehicleBodyName,
                        ImgData = await ReadAllBytesAsync(request.VehicleBodyName),
                        ImgType = 2,
                        RegionCode = request.ProjectOutId,
                        TakeTime = request.LiftTime
                    };

                    var response = await RequestServerAsync<CarOrGatePhotoRequest, CarOrGatePhoto>(carImage, gate, auth.EndPoint);
                    if (response.HasVal() && !response.IsSuccessful) result.Message = string.Concat("上传车身照片：", response.Message);
                }
            }

            return result;
        }

        /// <summary>
        /// Converts the status request, sets the gate number and key, and posts it. Unlike
        /// RequestServerAsync, it does not fetch a new key and retry on key errors.
        /// </summary>
        public async Task<bool> UpdateStatusAsync(PushParkStatusRequest request, AuthInfo auth)
        {
            var carOrGate = ConvertHelper.Convert<CarOrGateStatus>(request);
            carOrGate.GateNo = request.Channel;
            // The key comes from the cache when one is present, so a stale cached key is sent as
            // is.
            carOrGate.PrivateKey = await GetPrivateKeyAsync(new GateInfo { GateNo = request.Channel, GateType = request.InOrOut, RegionCode = request.ProjectOutId }, auth.EndPoint);

            using var client = _clientFactory.CreateClient(ProviderName);
            var apiRequest = new CarOrGateStatusRequest
            {
                EndPointBaseUri = new Uri(auth.EndPoint),
                BaseInfo = carOrGate,
                Service = _service,
                Logger = _logger
            };
            var response = await client.ExecuteAsyc<Response<string>>(apiRequest, JsonSettings, false);

            return response.HasVal() && response.IsSuccessful;
        }

        #endregion Public

        #region Private

        /// <summary>
        /// Returns the cached key unless isNewGet is true; otherwise it asks the authorize
        /// endpoint, decrypts the returned value, caches it and returns it.
        /// </summary>
        private async Task<string> GetPrivateKeyAsync(GateInfo gate, string endPoint, bool isNewGet = false)
        {
            // Example: RegionCode "R1", GateNo "03" and GateType Entrance give
            // "GetPrivateKeyAsync:channel=R103&action=channelEntrance", because enum interpolation
            // uses the member name.
            var cacheKey = $"GetPrivateKeyAsync:channel={gate.RegionCode}{gate.GateNo}&action=channel{gate.GateType}";

            if (!isNewGet)
            {
                var current = _cache.Get<string>(cacheKey);
                if (current.HasVal()) return current;
            }

            var gateNo = $"{gate.RegionCode}{gate.GateNo}";
            // The timestamp is converted to the Asia/Shanghai zone, and FindSystemTimeZoneById
            // throws TimeZoneNotFoundException if the host cannot resolve that id.
            var now = TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.FindSystemTimeZoneById("Asia/Shanghai"));

            var authInfo = new AuthorizeInfo
            {
                Channel = gateNo,
                Action = $"channel{gate.GateType}",
                AuthKey = GateSearch.AuthKey,
                Time = now
            };

            using var client = _clientFactory.CreateClient(ProviderName);
            var apiRequest = new AuthorizeRequest
            {
                EndPointBaseUri = new Uri(endPoint),
                BaseInfo = authInfo,
                Service = _service,
                Logger = _logger
            };
            var response = await client.ExecuteAsyc<Response<string>>(apiRequest, JsonSettings);

            if (response.HasVal() && response.IsSuccessful)
            {
                // Response.Result holds the serialized key payload; its Data.Authorize field is
                // decrypted by Kit.DecryptAsync before caching.
                var resp = await Security.Model.DataContractExtensions.DeserializeAsync<Kit.PrivateKeyResponse>(response.Result);
                if (resp.HasVal())
                {
                    var data = resp.Data.Authorize;
                    var prv = await Kit.DecryptAsync(data);
                    // Set overwrites any entry under the same key, so a forced refresh replaces
                    // the stale key for later calls.
                    _cache.Set(cacheKey, prv);
                    return prv;
                }
            }

            // Null is returned when authorization fails, and callers then send their request with
            // a null PrivateKey.
            return null;
        }

        /// <summary>
        /// Shared send path for gate-scoped posts: TRequest picks the concrete API request inside
        /// StandardPostRequest, and TBaseInfo must expose PrivateKey so the key can be added.
        /// </summary>
        private async Task<Response<string>> RequestServerAsync<TRequest, TBaseInfo>(TBaseInfo baseInfo, GateInfo gateInfo, string endPoint)
            where TRequest : PostBaseRequest<TBaseInfo>
            where TBaseInfo : IBaseInfo
        {
            // The first attempt uses the cached key when one exists, which avoids an authorize
            // round trip on every push.
            baseInfo.PrivateKey = await GetPrivateKeyAsync(gateInfo, endPoint);

            using var client = _clientFactory.CreateClient(ProviderName);
            var apiRequest = new StandardPostRequest<TRequest, TBaseInfo>
            {
                EndPointBaseUri = new Uri(endPoint),
                BaseInfo = baseInfo,
                Service = _service,
                Logger = _logger
            };
            var response = await client.ExecuteAsyc<Response<string>>(apiRequest, JsonSettings, false);

            // 用户信息错误、密钥错误、非通讯只支持
            if (response.HasVal() && !response.IsSuccessful && (response.Code == "-100" || response.Code == "-200" || response.Code == "33"))
            {
                // isNewGet bypasses the cache, so the server issues a fresh key. The same
                // apiRequest is then resent once, with no further retry.
                baseInfo.PrivateKey = await GetPrivateKeyAsync(gateInfo, endPoint, true);
                response = await client.ExecuteAsyc<Response<string>>(apiRequest, JsonSettings, false);
            }

            // Returns the resent response when a retry happened, otherwise the first one; either
            // may be null.
            return response;
        }

        /// <summary>
        /// Reads a file named relative to the content root and returns null for an empty path, a
        /// path outside that root or a missing file.
        /// </summary>
        private async Task<byte[]> ReadAllBytesAsync(string path)
        {
            byte[] data = null;

            if (path.HasVal())
            {
                // Falls back to the current directory when ContentRootPath is null or empty.
                var basePath = Path.GetFullPath(string.IsNullOrEmpty(_env.ContentRootPath) ? Directory.GetCurrentDirectory() : _env.ContentRootPath);
                // The trailing separator stops a sibling folder from passing the prefix test: with
                // base "/app", "/app2/x.jpg" does not start with "/app/".
                var basePrefix = Path.EndsInDirectorySeparator(basePath) ? basePath : basePath + Path.DirectorySeparatorChar;
                var fullPath = Path.GetFullPath(Path.Combine(basePath, path));
                // After normalization, a path such as "../x.jpg" resolves above the base and
                // returns null. The ordinal comparison is case-sensitive.
                if (!fullPath.StartsWith(basePrefix, StringComparison.Ordinal)) return data;

                var fileInfo = new FileInfo(fullPath);
                if (fileInfo.Exists)
                {
                    data = await File.ReadAllBytesAsync(fileInfo.FullName);
                }
            }

            return data;
        }

        /// <summary>
        /// Maps the host colour code to the platform's plate colour code: 1 and 2 pass through and
        /// 4 becomes 3. Any other input, such as 3 or 0, gives 9.
        /// </summary>
        private int GetColor(int color)
        {
            int plateColor = 9;

            switch (color)
            {
                /// <summary>
                /// 蓝色
                /// </summary>
                case 1: plateColor = 1; break;

                /// <summary>
                /// 黄色
                /// </summary>
                case 2: plateColor = 2; break;

                /// <summary>
                /// 绿色
                /// </summary>
                case 4: plateColor = 3; break;

                // The default repeats the initial value, so unknown colours always send 9.
                default: plateColor = 9; break;
            }
            return plateColor;
        }

        #endregion Private
    }
}
