// Stand-in for Nancy 1.x written for this project (Dradetix): the members its code uses, not Nancy's source.
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Nancy.Responses
{
    /// <summary>
    /// A JSON reply written with Newtonsoft.Json. Property names go out with only their first letter
    /// lower-cased (NIF -> nIF, PK_Utilizador -> pK_Utilizador); dictionary keys are kept; dates are ISO 8601.
    /// Usable outside a module too: `new JsonResponse(model, HttpStatusCode.BadRequest)`.
    /// </summary>
    public class JsonResponse : Response
    {
        public static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new FirstLetterLowerCaseResolver(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        public JsonResponse(object model, HttpStatusCode statusCode = HttpStatusCode.OK)
        {
            StatusCode = statusCode;
            ContentType = "application/json; charset=utf-8";
            // Serialized now, so that a failure surfaces inside the route (and reaches OnError).
            var bytes = Encoding.UTF8.GetBytes(Serialize(model));
            Contents = stream => stream.Write(bytes, 0, bytes.Length);
        }

        public static string Serialize(object model)
        {
            return JsonConvert.SerializeObject(model, SerializerSettings);
        }

        private class FirstLetterLowerCaseResolver : DefaultContractResolver
        {
            protected override string ResolvePropertyName(string name)
            {
                return string.IsNullOrEmpty(name) ? name : char.ToLowerInvariant(name[0]) + name.Substring(1);
            }

            protected override string ResolveDictionaryKey(string dictionaryKey) { return dictionaryKey; }
        }
    }
}
