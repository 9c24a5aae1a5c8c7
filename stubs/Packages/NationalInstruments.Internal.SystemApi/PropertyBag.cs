// Stands in for PropertyBag of the NI System API package (NationalInstruments.Internal.SystemApi):
// the properties of one system item, or a search filter.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace NationalInstruments.Internal.SystemApi
{
    public class PropertyBag
    {
        private readonly Dictionary<AttributeTag, object> _properties = new Dictionary<AttributeTag, object>();

        /// <summary>Sets a property. The stand-in service keeps no items between searches, so sticky changes nothing.</summary>
        public void SetProperty(AttributeTag tag, object value, bool sticky)
        {
            _properties[tag] = value;
        }

        public object GetPropertyOrDefault(AttributeTag tag, object defaultValue)
        {
            return _properties.TryGetValue(tag, out var value) ? value : defaultValue;
        }

        internal Dictionary<string, object> ToJson()
        {
            return _properties.ToDictionary(p => p.Key.ToString(), p => p.Value);
        }

        /// <summary>JSON strings become string, booleans bool and numbers uint (the only number type of the tags); unknown tags are skipped.</summary>
        internal static PropertyBag FromJson(Dictionary<string, JsonElement> properties)
        {
            var bag = new PropertyBag();
            foreach (var property in properties)
            {
                if (!Enum.TryParse(property.Key, out AttributeTag tag))
                    continue;

                var value = property.Value;
                bag._properties[tag] = value.ValueKind switch
                {
                    JsonValueKind.String => value.GetString(),
                    JsonValueKind.True => true,
                    JsonValueKind.False => false,
                    JsonValueKind.Number => value.GetUInt32(),
                    _ => null,
                };
            }
            return bag;
        }
    }
}
