/*
 * Publishes content of any type under a topic name.
 */
using System.Threading.Tasks;

namespace VelraTro.CAP
{
    /// <summary>
    /// 消息总线发布者
    /// </summary>
    public interface ICapPublisher
    {
        Task PublishAsync<T>(string name, T content);
    }
}
