// 替身：AlmeVex 平台 HTTP 接口的替身（真实平台在此无法获得），只在回环地址上监听。
// 登记闸机、颁发秘钥、按 BaseInfo 的字段与颁发给该记录闸机的秘钥校验 Md5Info，接受的记录保存在内存中并逐行打印。
// 启动：dotnet run --project stubs/AlmeVex.Server --urls http://127.0.0.1:5080 --AlmeVex:AuthKey=<授权码>
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

await new AlmeVexServer(args).App.RunAsync();

/// <summary>
/// AlmeVex 平台替身：闸机、已颁发的秘钥与收到的记录都只在内存中，重启即忘
/// </summary>
public class AlmeVexServer
{
    private const string Api = "/api/ElectronicCouplet/";

    private static readonly JsonSerializerOptions PrintOptions = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public WebApplication App { get; }

    /// <summary>
    /// 已登记的闸机：闸机编号 → 工地区域编号
    /// </summary>
    public ConcurrentDictionary<string, string> Gates { get; } = new();

    /// <summary>
    /// 已颁发的秘钥 → 颁发给的通道：停车场为 Channel（工地区域编码 + 闸机编号），闸机为区域编号 + 闸机编号
    /// </summary>
    public ConcurrentDictionary<string, string> Keys { get; } = new();

    /// <summary>
    /// 接受的记录，Route 为接口名，照片只记字节数 ImgBytes
    /// </summary>
    public ConcurrentQueue<JsonObject> Records { get; } = new();

    /// <param name="args">--urls 监听地址，--AlmeVex:AuthKey 停车场接入方的授权码</param>
    public AlmeVexServer(string[] args)
    {
        App = WebApplication.Create(args);
        var authKey = App.Configuration["AlmeVex:AuthKey"];

        App.MapGet(Api + "reg", (HttpRequest http) =>
        {
            string gateNo = http.Query["GateNo"];
            if (string.IsNullOrEmpty(gateNo)) return Answer("-1", "闸机编号不能为空");
            Gates[gateNo] = http.Query["RegionNo"];
            return Answer("0", "登记成功");
        });

        // 停车场：按授权码颁发，秘钥加密后放在 Data.Authorize；闸机：须已登记，秘钥放在 Content
        App.MapGet(Api + "gsk", (HttpRequest http) =>
        {
            var key = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            if (http.Query.ContainsKey("AuthKey"))
            {
                if (http.Query["AuthKey"] != authKey) return Answer("-100", "授权码错误");
                Keys[key] = http.Query["Channel"].ToString();
                using var aes = Aes.Create();
                aes.Key = MD5.HashData(Encoding.UTF8.GetBytes(authKey));
                var encrypted = Convert.ToBase64String(aes.EncryptEcb(Encoding.UTF8.GetBytes(key), PaddingMode.PKCS7));
                return Answer("0", "成功", data: new JsonObject { ["Authorize"] = encrypted });
            }

            if (!Gates.ContainsKey(http.Query["GateNo"].ToString())) return Answer("-1", "闸机未登记");
            Keys[key] = $"{http.Query["RegionNo"]}{http.Query["GateNo"]}";
            return Answer("0", "成功", key);
        });

        App.MapPost(Api + "bind", async (HttpRequest http) => Keep("bind", (await JsonNode.ParseAsync(http.Body))["BaseInfo"].AsObject()));
        Signed("endu", "VehicleNo", "RegionType", "RegionNo");
        Signed("exdu", "VehicleNo", "RegionType", "RegionNo");
        Signed("viu", "RecordId", "ImgType", "ImgName");
        Signed("ugs", "GateNo", "Status", "UpdateTime");
        Signed("endx", "GateNo", "RegionType", "RegionNo");
    }

    /// <summary>
    /// 签名接口：明文为 BaseInfo 的各字段依次相连，Md5Info 须为明文加一个秘钥的大写 MD5，该秘钥颁发给的通道以记录的区域编号 + 闸机编号结尾
    /// </summary>
    private void Signed(string route, params string[] fields)
    {
        App.MapPost(Api + route, async (HttpRequest http) =>
        {
            var body = await JsonNode.ParseAsync(http.Body);
            var info = body["BaseInfo"].AsObject();
            var openText = string.Concat(fields.Select(x => info[x]?.ToString()));
            var md5Info = body["Md5Info"]?.ToString();
            var gate = $"{info["RegionNo"]}{info["GateNo"]}";
            if (!Keys.Any(x => x.Value.EndsWith(gate) && Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(openText + x.Key))) == md5Info))
                return Answer("-200", "签名错误");

            if (info.Remove("ImgData", out var img))
                info["ImgBytes"] = img is null ? 0 : Convert.FromBase64String(img.ToString().Split(',')[1]).Length;
            return Keep(route, info);
        });
    }

    private IResult Keep(string route, JsonObject info)
    {
        info["Route"] = route;
        Records.Enqueue(info);
        Console.WriteLine($"{route} {info.ToJsonString(PrintOptions)}");
        return Answer("0", "成功");
    }

    private static IResult Answer(string code, string message, string content = null, JsonObject data = null)
    {
        var answer = new JsonObject { ["Code"] = code, ["Message"] = message };
        if (content is not null) answer["Content"] = content;
        if (data is not null) answer["Data"] = data;
        return Results.Json(answer);
    }
}
