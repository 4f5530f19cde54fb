// Stand-in for Zenrolor.Basic's SerializeHandler, which no registry serves:
// stores an object in a file as System.Text.Json's UTF-8 bytes and loads it back.
using System.IO;
using System.Text.Json;

namespace Zenrolor.Basic
{
    public static class SerializeHandler
    {
        public static void Serialize<T>(T obj, string fileName)
        {
            File.WriteAllBytes(fileName, JsonSerializer.SerializeToUtf8Bytes(obj));
        }

        public static T Deserialize<T>(string fileName)
        {
            return JsonSerializer.Deserialize<T>(File.ReadAllBytes(fileName));
        }
    }
}
