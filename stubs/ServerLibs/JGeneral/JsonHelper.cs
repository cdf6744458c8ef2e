// Stand-in for the maker's JGeneral.JsonHelper: object <-> JSON text through Newtonsoft.Json.
using Newtonsoft.Json;

namespace JGeneral
{
    public static partial class JsonHelper
    {
        public static string SerializeObject(object o)
        {
            return JsonConvert.SerializeObject(o);
        }

        public static T DeserializeJsonToObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
