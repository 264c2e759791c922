/*
 * Finds plugin types by scanning every DLL in the plugin directory for public types marked with
 * PluginAttribute. Results are produced lazily, so the scan runs as the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using Chatter.Plugins.Client;

namespace Chatter.Logic
{
    internal static class PluginLoader
    {
        public static IEnumerable<Entry> GetAllPlugins()
        {
            string[] lists;
            try
            {
                // The listing sits in its own try, because C# forbids yield return inside a try
                // block that has a catch. Any listing failure ends the sequence empty.
                lists = Directory.GetFiles(Directories.PluginDirectory, "*.dll");
            }
            catch
            {
                yield break;
            }

            foreach (string plugin in lists)
            {
                Assembly asm;
                try
                {
                    // A file that fails to load is skipped, and scanning continues with the next
                    // one.
                    asm = Assembly.LoadFrom(plugin);
                }
                catch
                {
                    continue;
                }

                foreach (Type type in asm.GetExportedTypes())
                {
                    // Inherited attributes are ignored, and only the first matching attribute
                    // supplies the friendly name.
                    object[] atts = type.GetCustomAttributes(typeof(PluginAttribute), false);
                    if (atts.Length == 0)
                        continue;

                    PluginAttribute att = (PluginAttribute)atts[0];
                    yield return new Entry { FriendlyName = att.FriendlyName, Type = type };
                }
            }
        }

        public class Entry
        {
            public string FriendlyName { get; set; }
            public Type Type { get; set; }
        }
    }
}
