// Stand-in for ICSharpCode.Core's LoggingService, which no registry serves: writes each error to standard error.
using System;

namespace ICSharpCode.Core
{
    public static class LoggingService
    {
        public static void Error(string message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public static class LoggingService<T>
    {
        public static void Error(string message)
        {
            Console.Error.WriteLine(typeof(T).FullName + ": " + message);
        }
    }
}
