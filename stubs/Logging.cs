// Stand-in for the maker's logging library: each line goes to the console with time, level and
// source.
using System;

namespace Braroro.Elvovia.TC.Libs.Abstractions.Logging
{
    public class Logger
    {
        private readonly string source;

        public Logger(string source)
        {
            this.source = source;
        }

        public void Debug(string message) => Write("DEBUG", message);
        public void Info(string message) => Write("INFO", message);
        public void Warn(string message) => Write("WARN", message);
        public void Error(string message) => Write("ERROR", message);

        private void Write(string level, string message)
        {
            Console.WriteLine($"{Clock.Now:yyyy-MM-dd HH:mm:ss.fff} {level} [{source}] {message}");
        }
    }
}
