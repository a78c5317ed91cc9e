/*
 * Builds an ASP.NET Core service provider from settings and creates upstream implementations by
 * reflection. BuildServices must run first: it registers the HTTP client factory, cache and
 * publisher, and copies AlmeVex:AuthKey into GateSearch.AuthKey, which key decryption reads.
 * CreateProvider then looks in the AlmeVex assembly for the one type that implements the requested
 * type and is tagged with this provider name, and builds it with constructor arguments taken from
 * those services.
 */
using System.Reflection;
using VelraTro.CAP;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Caching;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace VelraTro.Security.Upstream.AlmeVex.Example
{
    /// <summary>
    /// 宿主平台所做的部分：构建服务，按 Provider 特性找到上游服务并创建
    /// </summary>
    public static class Platform
    {
        private const string ProviderName = "AlmeVex";

        /// <summary>
        /// 按设置构建服务：HttpClient 工厂、LocalCache、CAP 替身、日志，IWebHostEnvironment 的内容根目录为当前目录
        /// </summary>
        public static IServiceProvider BuildServices(string[] settings)
        {
            var builder = WebApplication.CreateBuilder(settings);
            // Per-request information logs from HttpClient are hidden; warnings and errors still
            // appear.
            builder.Logging.AddFilter("System.Net.Http.HttpClient", LogLevel.Warning);
            builder.Services.AddHttpClient();
            builder.Services.AddSingleton<ICache, LocalCache>();
            builder.Services.AddSingleton<ICapPublisher, LogCapPublisher>();
            var services = builder.Build().Services;
            // Kit.DecryptAsync reads this static value rather than configuration; a missing
            // setting leaves it null.
            GateSearch.AuthKey = services.GetRequiredService<IConfiguration>()["AlmeVex:AuthKey"];
            return services;
        }

        /// <summary>
        /// 创建标注了 [Provider("AlmeVex")] 的 T 的实现
        /// </summary>
        public static T CreateProvider<T>(IServiceProvider services)
        {
            // Single throws when no type or more than one type matches, so each requested type
            // needs exactly one implementation tagged AlmeVex.
            var type = Assembly.Load("VelraTro.Security.Upstream.AlmeVex").GetTypes()
                .Single(x => typeof(T).IsAssignableFrom(x) && x.GetCustomAttribute<ProviderAttribute>()?.Name == ProviderName);
            // Constructor parameters such as ICapPublisher, IWebHostEnvironment and ILoggerFactory
            // are resolved from services.
            return (T)ActivatorUtilities.CreateInstance(services, type);
        }
    }
}
