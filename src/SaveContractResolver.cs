/*
 * JSON contract resolver used when saving settings. Every property named CustomerID gets a
 * ShouldSerialize that returns false, so serialization with this resolver never writes a customer
 * ID.
 */
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace RDS
{
    public class SaveContractResolver : DefaultContractResolver
    {
        public readonly static SaveContractResolver Instance = new SaveContractResolver();

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            if (property.PropertyName == "CustomerID")
            {
                property.ShouldSerialize = instance =>
                {
                    return false; //always omit
                };
            }
            return property;
        }
    }
}
