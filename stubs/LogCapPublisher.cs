// 替身：CAP 消息总线的替身（真实总线在此无法获得），编译进程序内。
// 每条发布的消息打印为一行 JSON，并保存在 Messages 中。
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraTro.CAP
{
    public class LogCapPublisher : ICapPublisher
    {
        /// <summary>
        /// 已发布的消息，每条一行 JSON：{"Name": 主题, "Content": 内容}
        /// </summary>
        public List<string> Messages { get; } = new();

        public Task PublishAsync<T>(string name, T content)
        {
            var line = JsonConvert.SerializeObject(new { Name = name, Content = content });
            Messages.Add(line);
            Console.WriteLine(line);
            return Task.CompletedTask;
        }
    }
}
