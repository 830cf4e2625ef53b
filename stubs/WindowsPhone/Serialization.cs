// Stand-in for the Silverlight Serializer library: reads an object graph written as JSON with
// "$type" names, looked up in the registered assemblies first. The app writes no such files; the
// [Serializer] classes are not called.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Serialization
{
    /// <summary>Marks a class that serializes the given type (it implements ISerializeObject).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SerializerAttribute : Attribute
    {
        public SerializerAttribute(Type serializesType)
        {
        }
    }

    public interface ISerializeObject
    {
        object[] Serialize(object target);

        object Deserialize(object[] data);
    }

    public static class SilverlightSerializer
    {
        private static readonly List<Assembly> Assemblies = new List<Assembly>();

        /// <summary>Registers an assembly whose types may be read; null is the calling assembly.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RegisterSerializationAssembly(Assembly assembly)
        {
            assembly = assembly ?? Assembly.GetCallingAssembly();
            lock (Assemblies)
            {
                if (!Assemblies.Contains(assembly))
                {
                    Assemblies.Add(assembly);
                }
            }
        }

        public static T Deserialize<T>(Stream stream)
        {
            var settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                SerializationBinder = new RegisteredTypesBinder()
            };
            using (var reader = new StreamReader(stream))
            {
                return JsonConvert.DeserializeObject<T>(reader.ReadToEnd(), settings);
            }
        }

        private class RegisteredTypesBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                lock (Assemblies)
                {
                    foreach (var assembly in Assemblies)
                    {
                        var type = assembly.GetType(typeName);
                        if (type != null)
                        {
                            return type;
                        }
                    }
                }
                return base.BindToType(assemblyName, typeName);
            }
        }
    }
}
