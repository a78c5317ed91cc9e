/*
 * Base types and helpers for the HTTP request layer. A request base holds dispatch data that never
 * leaves the process. A response base keeps the raw reply and derives success from it. A
 * reflection helper copies properties that share a name, and a converter fixes the date text used
 * in bodies and queries.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace VelraTro.Model
{
    public interface IRequest
    {
    }

    public interface IResponse
    {
    }

    /// <summary>
    /// 请求基类，其成员不作为参数发送
    /// </summary>
    public abstract class RequestBase
    {
        /// <summary>
        /// Both attributes are needed: JsonIgnore keeps these out of POST bodies and NotParameter
        /// keeps them out of GET query strings.
        /// </summary>
        [NotParameter, JsonIgnore]
        public virtual Uri EndPointBaseUri { get; set; }

        [NotParameter, JsonIgnore]
        public IServiceProvider Service { get; set; }

        [NotParameter, JsonIgnore]
        public ILogger Logger { get; set; }
    }

    /// <summary>
    /// 响应基类
    /// </summary>
    public abstract class ResponseBase
    {
        /// <summary>
        /// 是否成功：收到了响应
        /// </summary>
        [JsonIgnore]
        public virtual bool IsSuccessful => Result is not null;

        /// <summary>
        /// 原始响应内容
        /// </summary>
        [JsonIgnore]
        public string Result { get; set; }
    }

    public class PagedList<T>
    {
    }

    public static class ConvertHelper
    {
        /// <summary>
        /// 按同名属性复制为新的 T
        /// </summary>
        public static T Convert<T>(object source) where T : new()
        {
            var target = new T();
            foreach (var property in typeof(T).GetProperties())
            {
                var from = source.GetType().GetProperty(property.Name);
                // A value is copied only when the target property is writable and can hold the
                // source type. Example: an int source and a long target are skipped, because long
                // is not assignable from int. Skipped properties keep their defaults, and
                // reference values are shared rather than cloned.
                if (from is not null && property.CanWrite && property.PropertyType.IsAssignableFrom(from.PropertyType))
                    property.SetValue(target, from.GetValue(source));
            }
            return target;
        }
    }

    /// <summary>
    /// 日期格式 yyyy-MM-dd HH:mm:ss
    /// </summary>
    public class JsonDateTimeConverter : IsoDateTimeConverter
    {
        public const string Format = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// The format is set in the constructor so the converter can be added to Converters without
        /// further setup.
        /// </summary>
        public JsonDateTimeConverter() => DateTimeFormat = Format;
    }
}
