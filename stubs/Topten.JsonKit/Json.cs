// Stands in for Topten.JsonKit (Json.Parse<T>, Json.WriteFile, JsonOptions, [Json]), handing the work on to Newtonsoft.Json.
// It keeps JsonKit's rules for which members are written and under which key: a type with no [Json] member (or with
// [Json] on the type) writes its public fields and properties; otherwise only the marked members. The key is the
// attribute's, else the member name with its first letter lower-cased. Enums are written by name, [Flags] enums as numbers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Topten.JsonKit
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Field)]
    public class JsonAttribute : Attribute
    {
        public JsonAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; private set; }
    }

    [Flags]
    public enum JsonOptions
    {
        None = 0,
        WriteWhitespace = 1,
    }

    public static class Json
    {
        static JsonSerializerSettings Settings()
        {
            var settings = new JsonSerializerSettings { ContractResolver = Resolver.Instance };
            settings.Converters.Add(new NamedEnumConverter());
            return settings;
        }

        public static T Parse<T>(string data)
        {
            return JsonConvert.DeserializeObject<T>(data, Settings());
        }

        public static void WriteFile(string filename, object o, JsonOptions options)
        {
            var serializer = JsonSerializer.Create(Settings());
            using (var sw = new StreamWriter(filename))
            using (var writer = new JsonTextWriter(sw))
            {
                if ((options & JsonOptions.WriteWhitespace) != 0)
                {
                    writer.Formatting = Formatting.Indented;
                    writer.IndentChar = '\t';
                    writer.Indentation = 1;
                }
                serializer.Serialize(writer, o);
            }
        }

        class NamedEnumConverter : StringEnumConverter
        {
            public override bool CanConvert(Type objectType)
            {
                Type t = Nullable.GetUnderlyingType(objectType) ?? objectType;
                return t.IsEnum && !t.IsDefined(typeof(FlagsAttribute), false);
            }
        }

        class Resolver : DefaultContractResolver
        {
            public static readonly Resolver Instance = new Resolver();

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = objectType.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(m => (m is FieldInfo && !m.IsDefined(typeof(CompilerGeneratedAttribute), false))
                             || (m is PropertyInfo p && p.GetIndexParameters().Length == 0))
                    .ToList();
                bool allPublic = objectType.IsDefined(typeof(JsonAttribute), true) || !members.Any(m => m.IsDefined(typeof(JsonAttribute), false));
                return members.Where(m => m.IsDefined(typeof(JsonAttribute), false) || (allPublic && IsPublic(m))).ToList();
            }

            static bool IsPublic(MemberInfo m)
            {
                if (m is FieldInfo f)
                    return f.IsPublic;
                MethodInfo getter = ((PropertyInfo)m).GetGetMethod();
                return getter != null;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                var attribute = member.GetCustomAttribute<JsonAttribute>(false);
                property.PropertyName = attribute != null && attribute.Key != null
                    ? attribute.Key
                    : char.ToLowerInvariant(member.Name[0]) + member.Name.Substring(1);
                property.Readable = member is FieldInfo || ((PropertyInfo)member).GetGetMethod(true) != null;
                property.Writable = member is FieldInfo || ((PropertyInfo)member).GetSetMethod(true) != null;
                // A member that cannot be set is filled in place (a list the constructor created); others get a new value.
                property.ObjectCreationHandling = property.Writable ? ObjectCreationHandling.Replace : ObjectCreationHandling.Reuse;
                return property;
            }
        }
    }
}
