// Stand-in for MinimalJson, a small JSON library (JsonValue, JsonObject, JsonArray): the members
// the scripts call, with the parsing and writing done by System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MinimalJson
{
    public abstract class JsonValue
    {
        private static readonly JsonWriterOptions WriterOptions = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public virtual JsonValue this[string name]
        {
            get { throw new NotSupportedException("Not an object: " + ToString()); }
        }

        public virtual int asInt()
        {
            throw new NotSupportedException("Not a number: " + ToString());
        }

        public virtual double asDouble()
        {
            throw new NotSupportedException("Not a number: " + ToString());
        }

        public virtual string asString()
        {
            throw new NotSupportedException("Not a string: " + ToString());
        }

        public virtual bool asBool()
        {
            throw new NotSupportedException("Not a boolean: " + ToString());
        }

        public virtual JsonArray asArray()
        {
            throw new NotSupportedException("Not an array: " + ToString());
        }

        public virtual JsonObject asObject()
        {
            throw new NotSupportedException("Not an object: " + ToString());
        }

        // The value as compact JSON text.
        public override string ToString()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, WriterOptions))
                {
                    Write(writer);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        internal abstract void Write(Utf8JsonWriter writer);

        // Throws JsonException for text that is not JSON.
        internal static JsonValue Parse(string text)
        {
            using (JsonDocument document = JsonDocument.Parse(text))
            {
                return From(document.RootElement);
            }
        }

        private static JsonValue From(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    JsonObject obj = new JsonObject();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        obj.add(property.Name, From(property.Value));
                    }
                    return obj;
                case JsonValueKind.Array:
                    JsonArray array = new JsonArray();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        array.add(From(item));
                    }
                    return array;
                case JsonValueKind.String:
                    return new JsonString(element.GetString());
                case JsonValueKind.Number:
                    return new JsonNumber(element.GetRawText());
                case JsonValueKind.True:
                    return JsonLiteral.True;
                case JsonValueKind.False:
                    return JsonLiteral.False;
                default:
                    return JsonLiteral.Null;
            }
        }
    }

    // Members keep their order; get and the indexer give the last member of that name, or null.
    public class JsonObject : JsonValue
    {
        private readonly List<string> _names = new List<string>();
        private readonly List<JsonValue> _values = new List<JsonValue>();

        public static JsonObject readFrom(string text)
        {
            return Parse(text).asObject();
        }

        public JsonObject add(string name, int value)
        {
            return add(name, new JsonNumber(value.ToString(CultureInfo.InvariantCulture)));
        }

        public JsonObject add(string name, bool value)
        {
            return add(name, value ? JsonLiteral.True : JsonLiteral.False);
        }

        public JsonObject add(string name, string value)
        {
            return add(name, JsonString.Of(value));
        }

        // Appends without looking for an existing member of that name.
        public JsonObject add(string name, JsonValue value)
        {
            _names.Add(name);
            _values.Add(value);
            return this;
        }

        // Replaces the member of that name, or appends it.
        public JsonObject set(string name, string value)
        {
            int index = _names.LastIndexOf(name);
            if (index < 0)
            {
                return add(name, value);
            }
            _values[index] = JsonString.Of(value);
            return this;
        }

        public JsonObject Set(string name, string value)
        {
            return set(name, value);
        }

        public JsonValue get(string name)
        {
            int index = _names.LastIndexOf(name);
            return index < 0 ? null : _values[index];
        }

        public override JsonValue this[string name]
        {
            get { return get(name); }
        }

        public bool HasKey(string name)
        {
            return _names.LastIndexOf(name) >= 0;
        }

        public override JsonObject asObject()
        {
            return this;
        }

        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteStartObject();
            for (int i = 0; i < _names.Count; i++)
            {
                writer.WritePropertyName(_names[i]);
                _values[i].Write(writer);
            }
            writer.WriteEndObject();
        }
    }

    public class JsonArray : JsonValue, IEnumerable<JsonValue>
    {
        private readonly List<JsonValue> _values = new List<JsonValue>();

        public static JsonArray readFrom(string text)
        {
            return Parse(text).asArray();
        }

        public JsonArray add(int value)
        {
            return add(new JsonNumber(value.ToString(CultureInfo.InvariantCulture)));
        }

        public JsonArray add(JsonValue value)
        {
            _values.Add(value);
            return this;
        }

        public int size()
        {
            return _values.Count;
        }

        public JsonValue this[int index]
        {
            get { return _values[index]; }
        }

        public override JsonArray asArray()
        {
            return this;
        }

        public IEnumerator<JsonValue> GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteStartArray();
            foreach (JsonValue value in _values)
            {
                value.Write(writer);
            }
            writer.WriteEndArray();
        }
    }

    internal sealed class JsonString : JsonValue
    {
        private readonly string _value;

        internal JsonString(string value)
        {
            _value = value;
        }

        // A null string becomes the JSON null literal.
        internal static JsonValue Of(string value)
        {
            return value == null ? (JsonValue)JsonLiteral.Null : new JsonString(value);
        }

        public override string asString()
        {
            return _value;
        }

        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteStringValue(_value);
        }
    }

    // Keeps the number's text; asInt accepts only integer text, as a minimal parser does.
    internal sealed class JsonNumber : JsonValue
    {
        private readonly string _text;

        internal JsonNumber(string text)
        {
            _text = text;
        }

        public override int asInt()
        {
            return int.Parse(_text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
        }

        public override double asDouble()
        {
            return double.Parse(_text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteRawValue(_text, true);
        }
    }

    internal sealed class JsonLiteral : JsonValue
    {
        internal static readonly JsonLiteral Null = new JsonLiteral(null);
        internal static readonly JsonLiteral True = new JsonLiteral(true);
        internal static readonly JsonLiteral False = new JsonLiteral(false);

        private readonly bool? _value;

        private JsonLiteral(bool? value)
        {
            _value = value;
        }

        public override bool asBool()
        {
            if (_value == null)
            {
                return base.asBool();
            }
            return _value.Value;
        }

        internal override void Write(Utf8JsonWriter writer)
        {
            if (_value == null)
            {
                writer.WriteNullValue();
            }
            else
            {
                writer.WriteBooleanValue(_value.Value);
            }
        }
    }
}
