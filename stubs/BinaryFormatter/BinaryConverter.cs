// Stand-in for the NuGet package BinaryFormatter, which is not served here: only the members that
// ApiRequestManager calls, encoding an object as its JSON (Newtonsoft.Json) in UTF-8 bytes.
using Newtonsoft.Json;
using System.Text;

namespace BinaryFormatter
{
    public class BinaryConverter
    {
        public byte[] Serialize<T>(T obj)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj));
        }

        public T Deserialize<T>(byte[] data)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data));
        }
    }
}
