// Stand-in for the JsonFx 1.x plug-in (JsonFx.Json attributes, settings and exceptions; JsonFx.IO placeholder).
using System;

namespace JsonFx.Json
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class JsonIgnoreAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Enum | AttributeTargets.Class, AllowMultiple = false)]
    public class JsonNameAttribute : Attribute
    {
        public JsonNameAttribute() { }
        public JsonNameAttribute(string jsonName) { Name = jsonName; }
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class JsonSpecifiedPropertyAttribute : Attribute
    {
        public JsonSpecifiedPropertyAttribute() { }
        public JsonSpecifiedPropertyAttribute(string propertyName) { SpecifiedProperty = propertyName; }
        public string SpecifiedProperty { get; set; }
    }

    // Marks a class whose objects may carry the type hint member (JsonReaderSettings.TypeHintName) naming their concrete type.
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class JsonTypeHintAttribute : Attribute
    {
    }

    public class JsonReaderSettings
    {
        public string TypeHintName;
    }

    public class JsonSerializationException : InvalidOperationException
    {
        public JsonSerializationException(string message) : base(message) { }
        public JsonSerializationException(string message, Exception inner) : base(message, inner) { }
    }

    public class JsonDeserializationException : JsonSerializationException
    {
        public JsonDeserializationException(string message, Exception inner) : base(message, inner) { }
    }
}

namespace JsonFx.IO
{
    // Only imported by the game (`using JsonFx.IO;`); nothing of it is used.
    public static class JsonFxIOPlaceholder
    {
    }
}
