/*
 * Static helpers for calling an HTTP API: one lazily created shared HttpClient, JSON conversion
 * through Newtonsoft.Json, and builders that wrap objects as JSON or binary request bodies.
 * SetBaseAddress must run before Client is first read, because the client takes BaseAddress only
 * when it is created. The content builders serialize through the Serialize and SerializeBigData
 * helpers in this class.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
namespace evsaNor.ApiCommunication2
{
    public class ApiRequestManager
    {
        private static HttpClient _client;

        public static LoginTokenContract TOKEN { get; set; }

        public static string LoginPage { get; set; }

        public static void SetBaseAddress(string address)
        {
            BaseAddress = address;
        }
        public static void SetApiAddress(string apiAddress)
        {
            ApiAddress = apiAddress;
        }

        public static string ApiAddress { get; private set; }
        public static string BaseAddress { get; private set; }

        /// <summary>
        /// Private and empty, so the class cannot be instantiated and every member is used
        /// statically.
        /// </summary>
        ApiRequestManager()
        {

        }


        /// <summary>
        /// Creates the client on first read and then returns that same instance. Calling
        /// SetBaseAddress afterwards leaves the existing client's address unchanged, and a null
        /// BaseAddress makes new Uri throw on first read.
        /// </summary>
        public static HttpClient Client
        {
            get
            {
                if (_client == null)
                {
                    _client = new HttpClient();
                    _client.BaseAddress = new Uri(BaseAddress);
                  
                }
                return _client;
            }
        }

        /// <summary>
        /// Gives null for reference types and the zero value for value types, such as 0 for int.
        /// </summary>
        public static T ReturnNothing<T>()
        {
            return default(T);
        }
        public static T Deserialize<T>(string jsonV)
        {
            return JsonConvert.DeserializeObject<T>(jsonV);
        }


        public static string Serialize<T>(T objToSerialize)
        {
            return JsonConvert.SerializeObject(objToSerialize);
        }

        public static byte[] SerializeBigData<T>(T objToSerialize)
        {
            var encoder = new BinaryFormatter.BinaryConverter();
            return encoder.Serialize(objToSerialize);
        }

        public static T DeserializeBigData<T>(byte[] arrayToDeserialize)
        {
            var decoder = new BinaryFormatter.BinaryConverter();
            return decoder.Deserialize<T>(arrayToDeserialize);
        }

        public static StringContent BuildMessageContent(object objectToSerialize)
        {
            var jsonV = Serialize<object>(objectToSerialize);

            var content = new StringContent(jsonV);
            // StringContent already sets a text/plain header with a charset, so changing only
            // MediaType keeps that charset and switches the type to JSON.
            content.Headers.ContentType.MediaType = "application/json";
            return content;
        }
        /// <summary>
        /// Generic overload: Serialize infers T from the argument, whereas the object overload
        /// always calls Serialize&lt;object&gt;.
        /// </summary>
        public static StringContent BuildMessageContent<T>(T objectToSerialize)
        {
            var jsonV = Serialize(objectToSerialize);

            var content = new StringContent(jsonV);
            content.Headers.ContentType.MediaType = "application/json";
            return content;
        }

        public static ByteArrayContent BuildMessageContentByteArray<T>(T objectToSerialize)
        {
            var bytes = SerializeBigData(objectToSerialize);

            var content = new ByteArrayContent(bytes);
            // Replaces the whole Content-Type header, because ByteArrayContent gives no header to
            // edit.
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-binary");
            return content;
        }

    }

}
