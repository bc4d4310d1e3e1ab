// Replacement for SimpleJSON's JSONNode, the members the code calls, over Newtonsoft.Json.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public class JSONNode
    {
        readonly JToken token;
        JSONNode(JToken token) { this.token = token; }
        public static JSONNode Parse(string aJSON) => new JSONNode(JToken.Parse(aJSON));
        public JSONNode this[string aKey] => new JSONNode((token as JObject)?[aKey]);
        public JSONNode this[int aIndex] => new JSONNode((token as JArray)?[aIndex]);
        public int Count => token?.Children().Count() ?? 0;
        public string Value => token is JValue v ? (string)v : "";
        /// <summary>
        /// Non-numeric tokens throw here, whereas SimpleJSON's AsDouble returns 0 when parsing
        /// fails.
        /// </summary>
        public double AsDouble => token == null ? 0 : (double)token;
        public float AsFloat => (float)AsDouble;
        public int AsInt => (int)AsDouble;
    }
}
