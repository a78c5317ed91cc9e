/*
 * Attributes that drive HTTP dispatch and provider lookup. A request class carries a GET or POST
 * subclass of RequestAttribute, and HttpClientExtensions reads it to choose the URL, the method
 * and the body form. NotParameter keeps a property out of query strings, and Provider tags an
 * implementation with the platform name that Platform.CreateProvider matches.
 */
using System;
using System.Net.Http;

namespace VelraTro
{
    /// <summary>
    /// 接口请求：路径、内容类型与请求方式
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public abstract class RequestAttribute : Attribute
    {
        protected RequestAttribute(string path, string contentType)
        {
            Path = path;
            ContentType = contentType;
        }

        public string Path { get; }

        public string ContentType { get; }

        /// <summary>
        /// Each subclass fixes the method, so the attribute's type alone decides between a query
        /// string and a body.
        /// </summary>
        public abstract HttpMethod Method { get; }
    }

    /// <summary>
    /// GET 请求，参数放在查询串中
    /// </summary>
    public class GetRequestAttribute : RequestAttribute
    {
        /// <summary>
        /// A GET request sends no content, so SendAsync never uses this content type.
        /// </summary>
        public GetRequestAttribute(string path, string contentType) : base(path, contentType) { }

        public override HttpMethod Method => HttpMethod.Get;
    }

    /// <summary>
    /// POST 请求，请求体为 JSON
    /// </summary>
    public class PostRequestAttribute : RequestAttribute
    {
        public PostRequestAttribute(string path, string contentType) : base(path, contentType) { }

        public override HttpMethod Method => HttpMethod.Post;
    }

    /// <summary>
    /// 不作为请求参数
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NotParameterAttribute : Attribute
    {
    }

    /// <summary>
    /// 请求体中的字段名
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class BodyAttribute : Attribute
    {
        public BodyAttribute(string name) => Name = name;

        public string Name { get; }
    }

    /// <summary>
    /// 上游平台名称，平台按此查找服务
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ProviderAttribute : Attribute
    {
        /// <summary>
        /// Platform.CreateProvider compares names with ==, so matching is ordinal and
        /// case-sensitive.
        /// </summary>
        public ProviderAttribute(string name) => Name = name;

        public string Name { get; }
    }
}
