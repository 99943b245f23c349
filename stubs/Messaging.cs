// Stand-in for the maker's message broker client: a folder broker. Each queue is a folder under the
// setting MessageBroker:Folder (relative to the base directory), each message one JSON file in it.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Microsoft.Extensions.Configuration;

namespace Braroro.Elvovia.TC.Libs.Messaging
{
    public interface IMessageBroker
    {
        string Name { get; set; }
        void Connect();
        bool Send<T>(string queue, T message);
        void Subscribe<T>(string queue, Action<T> handler);
    }

    public class FolderMessageBroker : IMessageBroker
    {
        private readonly string folder;
        private bool connected;

        public FolderMessageBroker(IConfiguration configuration)
        {
            folder = Path.Combine(AppContext.BaseDirectory, configuration["MessageBroker:Folder"]);
        }

        public string Name { get; set; }

        public void Connect()
        {
            connected = true;
        }

        /// <summary>
        /// Writes the message as a .json file in the queue's folder; false when not connected or
        /// when the folder cannot be made or written.
        /// </summary>
        public bool Send<T>(string queue, T message)
        {
            if (!connected)
            {
                return false;
            }

            try
            {
                var path = Path.Combine(Directory.CreateDirectory(Path.Combine(folder, queue)).FullName, $"{DateTime.UtcNow:yyyyMMddHHmmssfffffff}-{Guid.NewGuid():N}");
                // Written under another name first, so a reader never sees half a message.
                File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(message));
                File.Move(path + ".tmp", path + ".json");
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Polls the queue's folder: each .json file, oldest name first, goes to the handler and is
        /// then deleted; a file that is not a valid message is logged and deleted.
        /// </summary>
        public void Subscribe<T>(string queue, Action<T> handler)
        {
            var directory = Directory.CreateDirectory(Path.Combine(folder, queue));
            var logger = new Logger(Name ?? nameof(FolderMessageBroker));

            Task.Run(async () =>
            {
                while (true)
                {
                    foreach (var file in directory.GetFiles("*.json").OrderBy(f => f.Name))
                    {
                        try
                        {
                            handler(JsonSerializer.Deserialize<T>(File.ReadAllText(file.FullName)));
                        }
                        catch (JsonException ex)
                        {
                            logger.Warn($"{file.FullName} is not a valid message and is removed: {ex.Message}");
                        }

                        file.Delete();
                    }

                    await Task.Delay(500);
                }
            });
        }
    }
}
