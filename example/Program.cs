// 启动：代替宿主平台（平台为厂商所有，在此无法获得），只做它的那一部分：
// 构建服务，按 [Provider("AlmeVex")] 找到上游服务，读入请求文件，执行一个作业并以 JSON 打印结果。
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using VelraTro.Security;
using VelraTro.Security.Abstractions;
using VelraTro.Security.Model.Labor;
using VelraTro.Security.Upstream.AlmeVex.Example;

// The job name and request file are required; endpoint and auth key follow them as options and are
// not checked here.
if (args.Length < 2)
{
    Console.WriteLine("用法：dotnet run --project example -- <park-bind|park-push|park-status|realname-bind|realname-attend> <请求文件> --AlmeVex:EndPoint=<上游地址> --AlmeVex:AuthKey=<授权码>");
    return 1;
}

// Everything after the first two arguments goes to the host builder, whose command-line
// configuration turns --AlmeVex:EndPoint=x into the setting AlmeVex:EndPoint.
var services = Platform.BuildServices(args[2..]);
var auth = new AuthInfo { EndPoint = services.GetRequiredService<IConfiguration>()["AlmeVex:EndPoint"] };
var json = File.ReadAllText(args[1]);
// Deserializes on demand, so the file is read only as the type the chosen job needs.
T Read<T>() => JsonConvert.DeserializeObject<T>(json);
// Both providers are created before the job is chosen, so a missing implementation of either one
// makes every job fail.
var park = Platform.CreateProvider<IUpstreamParkService>(services);
var realName = Platform.CreateProvider<BaseRealNameService>(services);

object result = args[0] switch
{
    "park-bind" => await park.BindDeviceAsync(Read<BindDeviceRequest>(), auth),
    "park-push" => await park.PushVehicleAsync(Read<PushVehicleItemRequest>(), auth),
    "park-status" => await park.UpdateStatusAsync(Read<PushParkStatusRequest>(), auth),
    "realname-bind" => await realName.BindDeviceAsync(Read<BindDeviceRequest>(), auth),
    "realname-attend" => await realName.PushAttendAsync(Read<AttendanceItem>(), auth),
    _ => throw new ArgumentException($"未知作业：{args[0]}")
};
// A bool result, for example, prints as true.
Console.WriteLine(JsonConvert.SerializeObject(result));
return 0;
