/*
 * Loads and saves a settings object as XML with XmlSerializer. Each call reports success as a bool
 * rather than throwing for the failures it catches.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Chatter.Logic
{
    internal static class SettingsIO
    {
        /// <summary>
        /// On every false return, settings is null.
        /// </summary>
        public static bool TryLoad(string path, Type type, out object settings)
        {
            settings = null;
            try
            {
                // Creates the containing folder before opening the file, so a later TrySave to the
                // same path has a folder to write into.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            }
            catch (Exception) { return false; }

            Stream stream;
            try
            {
                // A missing or unreadable file returns false.
                stream = File.Open(path, FileMode.Open, FileAccess.Read);
            }
            catch (Exception) { return false; }

            using (stream)
            {
                try
                {
                    XmlSerializer serializer = new XmlSerializer(type);
                    settings = serializer.Deserialize(stream);
                }
                catch (InvalidOperationException) { return false; }
                return true;
            }
        }
        public static bool TrySave(string path, object settings)
        {
            Stream stream;
            try
            {
                // File.Create overwrites any existing file, and it does not create the folder.
                stream = File.Create(path);
            }
            catch (Exception) { return false; }

            using (stream)
            {
                try
                {
                    // The serializer is built from the runtime type, so subclasses are saved as
                    // themselves.
                    XmlSerializer serializer = new XmlSerializer(settings.GetType());
                    serializer.Serialize(stream, settings);
                }
                catch (Exception) { return false; }
                return true;
            }
        }
    }
}
