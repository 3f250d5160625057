/*
 * Owns the one ClientSettings object the application shares and keeps it as XML in
 * client_config.cfg, a path relative to the process's working directory. The lazily created
 * instance loads that file in its private constructor, so the first access to Instance does file
 * I/O. Callers then change Settings in memory and call Save to write it back.
 */
using System;
using System.IO;
using System.Windows;
using System.Runtime.Serialization;
using System.Xml;
using System.Runtime.CompilerServices;

namespace KnowSEnsor.Settings
{
    class ClientSettingsManager
    {
        private const string configFile = "client_config.cfg";
        private static volatile ClientSettingsManager instance;
        private static object syncRoot = new Object();
        private ClientSettings settings;

        public static ClientSettingsManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new ClientSettingsManager();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// An I/O failure while loading is not caught here and surfaces from the first Instance
        /// access.
        /// </summary>
        private ClientSettingsManager()
        {
            Load();
        }


        /// <summary>
        /// Replacing the object does not write it; only Save does.
        /// </summary>
        public ClientSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }


        /// <summary>
        /// Synchronized locks on this instance, so Save and Load never interleave. FileMode.Create
        /// truncates any old file. An exception during writing closes the stream but may leave the
        /// file partial.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool Save()
        {
            using (Stream stream = File.Open(configFile, FileMode.Create))
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(ClientSettings));
                serializer.WriteObject(stream, settings);
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool Load()
        {
            if (File.Exists(configFile))
            {
                Stream stream = File.Open(configFile, FileMode.Open);
                DataContractSerializer serializer = new DataContractSerializer(typeof(ClientSettings));
                try
                {
                    // An unreadable or corrupt file falls back to defaults in memory only; the bad
                    // file stays until the next Save overwrites it.
                    settings = (ClientSettings)serializer.ReadObject(stream);
                }
                catch (SerializationException)
                {
                    InitSettings();
                }
                catch (XmlException)
                {
                    InitSettings();
                }
                stream.Close();
            }
            else
            {
                InitSettings();
            }
            // Always true, so callers cannot tell whether defaults replaced the file's contents.
            return true;
        }
        /// <summary>
        /// Defaults come from ClientSettings' field initializers.
        /// </summary>
        private void InitSettings()
        {
            settings = new ClientSettings();
        }
    }
}
