/*
 * Type record whose properties Json.NET maps from the snake-case keys named in each JsonProperty
 * attribute, such as type_id.
 */
using Newtonsoft.Json;

namespace CoursePlayer
{
    public class TypeInfo
    {
        [JsonProperty("type_id")]
        public int TypeId { get; set; }
        [JsonProperty("type_name")]
        public string TypeName { get; set; }
        [JsonProperty("type_showtype")]
        public string TypeShowType { get; set; }
        [JsonProperty("type_sortCode")]
        public int TypeSortCode { get; set; }
    }
}
