/*
 * Maps every codec name to the writer factory that offers it, and routes codec and writer creation
 * through that map. The map is built once, when the type is first used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TIS.Image;

namespace PluginAviCapture
{
    public static class AviWriterService
    {
        static Dictionary<string, IAviWriterFactory> dict;

        static AviWriterService()
        {
            // Finds every loaded class that implements IAviWriterFactory and creates it through
            // its parameterless constructor. A codec name repeated within one factory or across
            // factories makes ToDictionary throw, so the type initializer fails.
            dict = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(s => s.GetTypes())
                .Where(p => typeof(IAviWriterFactory).IsAssignableFrom(p))
                .Where(t => t.IsClass)
                .Select(t => (IAviWriterFactory)Activator.CreateInstance(t))
                .SelectMany(f => f.Codecs.ToDictionary(e => e.Name, e => f)).ToDictionary(par => par.Key, par => par.Value);
        }

        public static IAviCodec CreateCodec(string name)
        {
            if (dict.ContainsKey(name))
            {
                return dict[name].CreateCodec(name);
            }
            return null;
        }

        public static List<string> AvailableCodecs { get { return dict.Keys.ToList(); } }

        /// <summary>
        /// Returns null when the codec is not an IAviCodec or its name belongs to no discovered
        /// factory.
        /// </summary>
        public static IAviWriter CreateAvi(string fileName, object codec, int width, int height, float fps)
        {
            if (codec is IAviCodec)
            {
                var c = (IAviCodec)codec;
                if (dict.ContainsKey(c.Name))
                {
                    return dict[c.Name].CreateWriter(fileName, width, height, fps, c);
                }
            }
            return null;
        }
    }
}
