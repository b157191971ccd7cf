// Stand-in for Util, the maker's helper library, which cannot be had here.
using System;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Xml.Serialization;

namespace Util
{
    public static class Log
    {
        public static void WriteException(Exception ex)
        {
            Console.Error.WriteLine(ex);
        }
    }

    public static class Serialization
    {
        public static void SerializeToXML(Type type, object value, string filename)
        {
            using (var stream = File.Create(filename))
            {
                new XmlSerializer(type).Serialize(stream, value);
            }
        }

        public static object DeserializeFromXML(Type type, string filename)
        {
            using (var stream = File.OpenRead(filename))
            {
                return new XmlSerializer(type).Deserialize(stream);
            }
        }
    }

    public static class LocalizationManager
    {
        public static ResourceManager Resource { get; set; }

        /// <summary>
        /// Sets the Text of each field of target whose value has one and whose name, after
        /// className and "_", names a string in Resource.
        /// </summary>
        public static void UpdateFields(string className, object target)
        {
            foreach (var field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var text = Resource.GetString(className + "_" + field.Name);
                var value = field.GetValue(target);
                var property = value?.GetType().GetProperty("Text", typeof(string));
                if (text != null && property != null && property.CanWrite)
                {
                    property.SetValue(value, text);
                }
            }
        }
    }
}
