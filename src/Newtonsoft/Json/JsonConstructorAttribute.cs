using System;

namespace Newtonsoft.Json
{
    /// <summary>
    /// Marks the one constructor the JSON deserializer should use. It applies only to constructors.
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Constructor, AllowMultiple = false)]
    internal sealed class JsonConstructorAttribute : global::System.Attribute
    {
        public JsonConstructorAttribute()
        {
        }
    }
}
