/*
 * Runs the upstream services end to end against the in-process AlmeVex stub. Each test starts the
 * stub on a free loopback port, points the shared AuthInfo at it, and builds services with the
 * same authorization code. Key issuance therefore succeeds unless a test overrides that code.
 * Assertions read what the stub accepted from its Records queue and what the services published
 * through the logging CAP publisher.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using System.Text.Json.Nodes;
using VelraTro.CAP;
using VelraTro.Security.Abstractions;
using VelraTro.Security.Model.Labor;
using VelraTro.Security.Upstream.AlmeVex.Example;
using Xunit;

// GateSearch.AuthKey 为静态设置，测试依次运行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelraTro.Security.Upstream.AlmeVex.Tests
{
    /// <summary>
    /// 每个作业：像 example 一样按 Provider 特性创建上游服务，对接测试中启动的 AlmeVex 替身
    /// </summary>
    public class JobTests : IAsyncLifetime
    {
        /// <summary>
        /// Passed to both the stub and the services so that their authorization codes match;
        /// ParkPushWithWrongAuthKeyFailsWithServerCode rebuilds only the services with another
        /// value.
        /// </summary>
        private const string AuthKey = "AK-test";

        /// <summary>
        /// Passed on every call, so once StartServerAsync rewrites EndPoint, the next call goes to
        /// the restarted stub.
        /// </summary>
        private readonly AuthInfo _auth = new AuthInfo();
        private AlmeVexServer _server;
        private IServiceProvider _services;

        /// <summary>
        /// Calls CreateProvider on every read; tests that need several calls on one provider copy
        /// it into a local first.
        /// </summary>
        private IUpstreamParkService Park => Platform.CreateProvider<IUpstreamParkService>(_services);

        private BaseRealNameService RealName => Platform.CreateProvider<BaseRealNameService>(_services);

        public async Task InitializeAsync()
        {
            await StartServerAsync();
            _services = Platform.BuildServices([$"--AlmeVex:AuthKey={AuthKey}"]);
        }

        /// <summary>
        /// Disposes whichever stub is current, which after the restart test is the second one.
        /// </summary>
        public Task DisposeAsync() => _server.App.DisposeAsync().AsTask();

        #region ParkService

        [Fact]
        public async Task ParkBindsDevice()
        {
            Assert.True(await Park.BindDeviceAsync(new BindDeviceRequest { ProjectNumber = "SN-P001", Channel = "G1" }, _auth));
            // The bind record keeps the request's Channel under remark.
            Assert.Equal("G1", (string)Record("bind")["remark"]);
        }

        [Fact]
        public async Task ParkPushesVehicleEnteringWithPhotoAndLeaving()
        {
            File.WriteAllBytes("head.jpg", [1, 2, 3]);
            var park = Park;

            Assert.True((await park.PushVehicleAsync(Vehicle(FacilityType.Entrance, "head.jpg"), _auth)).IsSuccessful);
            Assert.True((await park.PushVehicleAsync(Vehicle(FacilityType.Exit), _auth)).IsSuccessful);
            Assert.Equal("粤B12345", (string)Record("endu")["VehicleNo"]);
            Assert.Equal("粤B12345", (string)Record("exdu")["VehicleNo"]);
            // The stub stores the decoded length of the part after the comma, so the 3-byte file
            // gives 3. Because Record uses Single, this also shows that the exit push, which has
            // no head photo, adds no viu record.
            Assert.Equal(3, (int)Record("viu")["ImgBytes"]);
        }

        [Fact]
        public async Task ParkKeepsEachRegionsKeyForSameGateNumber()
        {
            var park = Park;

            // Three pushes over two regions must leave only two issued keys: P001 gets one, P002
            // gets one, and the repeated P001 push is accepted without a third issuance.
            foreach (var region in new[] { "1,P001", "1,P002", "1,P001" })
            {
                var vehicle = Vehicle(FacilityType.Entrance);
                vehicle.ProjectOutId = region;
                Assert.True((await park.PushVehicleAsync(vehicle, _auth)).IsSuccessful);
            }
            Assert.Equal(2, _server.Keys.Count);
        }

        [Fact]
        public async Task ParkPushesGateStatusWithItsGate()
        {
            var status = new PushParkStatusRequest { Channel = "G1", InOrOut = FacilityType.Entrance, ProjectOutId = "1,P001", Status = 1, UpdateTime = DateTime.Now };

            Assert.True(await Park.UpdateStatusAsync(status, _auth));
            // The status record's GateNo comes from the request's Channel.
            Assert.Equal("G1", (string)Record("ugs")["GateNo"]);
        }

        [Fact]
        public async Task ParkRefreshesStaleKeyAfterServerRestart()
        {
            var park = Park;
            Assert.True((await park.PushVehicleAsync(Vehicle(FacilityType.Entrance), _auth)).IsSuccessful);

            // The new stub starts with an empty Keys map on a new port, so the key issued before
            // the restart no longer passes its signature check. A successful exit push therefore
            // shows that a fresh key was obtained from the new stub, whose Records then hold only
            // the exit.
            await _server.App.DisposeAsync();
            await StartServerAsync();

            Assert.True((await park.PushVehicleAsync(Vehicle(FacilityType.Exit), _auth)).IsSuccessful);
            Assert.Equal("粤B12345", (string)Record("exdu")["VehicleNo"]);
        }

        [Fact]
        public async Task ParkPushWithWrongAuthKeyFailsWithServerCode()
        {
            // Only the services get the wrong code; the stub still expects AuthKey and answers
            // -100 to any gsk request whose AuthKey differs.
            _services = Platform.BuildServices(["--AlmeVex:AuthKey=wrong"]);

            var result = await Park.PushVehicleAsync(Vehicle(FacilityType.Entrance), _auth);

            Assert.False(result.IsSuccessful);
            // The expected code is the stub's signature error -200, not the -100 of a refused
            // issuance; Keep is never reached, so Records stays empty.
            Assert.Equal("-200", result.Code);
            Assert.Empty(_server.Records);
        }

        [Fact]
        public async Task ParkDoesNotReadPhotoOutsideContentRoot()
        {
            var outside = Path.Combine(Path.GetTempPath(), "outside.jpg");
            File.WriteAllBytes(outside, [1, 2, 3]);

            // The relative path leads out of the working directory into the temp folder.
            var path = Path.GetRelativePath(Directory.GetCurrentDirectory(), outside);
            Assert.True((await Park.PushVehicleAsync(Vehicle(FacilityType.Entrance, path), _auth)).IsSuccessful);
            // The push still succeeds and a viu record exists, but ImgBytes is 0. The stub writes
            // 0 only when ImgData is present and null, so the file's bytes were not sent.
            Assert.Equal(0, (int)Record("viu")["ImgBytes"]);
        }

        #endregion ParkService

        #region RealNameService

        [Fact]
        public async Task RealNameRegistersGate()
        {
            Assert.True(await RealName.BindDeviceAsync(new BindDeviceRequest { Sn = "T1", RegionCode = "1,R001" }, _auth));
            // Region code 1,R001 is registered under the part after its comma.
            Assert.Equal("R001", _server.Gates["T1"]);
        }

        [Fact]
        public async Task RealNamePushesAttendanceOutWithPhotoAndPublishesOutcome()
        {
            var realName = RealName;
            // Registering T1 first lets the stub issue a gate key, since gsk without AuthKey
            // refuses unregistered gates.
            await realName.BindDeviceAsync(new BindDeviceRequest { Sn = "T1", RegionCode = "1,R001" }, _auth);

            Assert.True(await realName.PushAttendAsync(Attendance(), _auth));
            // Status 1 is expected to arrive as Direction 2 in the endx record.
            Assert.Equal(2, (int)Record("endx")["Direction"]);
            Assert.Equal(3, (int)Record("viu")["ImgBytes"]);
            // Exactly one message must be published, and it carries the push outcome.
            Assert.True((bool)Published()["IsSuccessful"]);
        }

        [Fact]
        public async Task RealNameAttendanceForUnregisteredGateFailsAndPublishesFailure()
        {
            // Without a prior bind, the stub refuses the gate key with -1. The push then returns
            // false, still publishes exactly one failure message, and leaves no record.
            Assert.False(await RealName.PushAttendAsync(Attendance(), _auth));
            Assert.False((bool)Published()["IsSuccessful"]);
            Assert.Empty(_server.Records);
        }

        #endregion RealNameService

        /// <summary>
        /// 在空闲的回环端口上启动 AlmeVex 替身
        /// </summary>
        private async Task StartServerAsync()
        {
            // Port 0 lets the OS pick a free port; after StartAsync, Urls holds the bound address,
            // which becomes the AuthInfo endpoint.
            _server = new AlmeVexServer(["--urls", "http://127.0.0.1:0", $"--AlmeVex:AuthKey={AuthKey}"]);
            await _server.App.StartAsync();
            _auth.EndPoint = _server.App.Urls.First();
        }

        /// <summary>
        /// Throws unless exactly one accepted record has this route.
        /// </summary>
        private JsonNode Record(string route) => _server.Records.Single(x => (string)x["Route"] == route);

        /// <summary>
        /// The cast requires the services to register LogCapPublisher as ICapPublisher, and Single
        /// requires exactly one published message.
        /// </summary>
        private JToken Published() => JObject.Parse(((LogCapPublisher)_services.GetRequiredService<ICapPublisher>()).Messages.Single())["Content"];

        /// <summary>
        /// Every vehicle uses gate G1, plate 粤B12345 and region 1,P001; head names a photo file and
        /// is null by default.
        /// </summary>
        private static PushVehicleItemRequest Vehicle(int inOrOut, string head = null) => new PushVehicleItemRequest
        {
            Id = 1001, Channel = "G1", InOrOut = inOrOut, License = "粤B12345", ProjectOutId = "1,P001", LiftTime = DateTime.Now, VehicleHeadName = head
        };

        /// <summary>
        /// 奇数状态为出场
        /// </summary>
        private static AttendanceItem Attendance() => new AttendanceItem
        {
            Id = 2001, Sn = "T1", Status = 1, IDNum = "110101199001011234", Name = "张三", Time = DateTime.Now, FileData = [1, 2, 3], OrgId = "1,R001"
        };
    }
}
