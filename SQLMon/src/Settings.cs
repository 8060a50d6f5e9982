namespace SQLMon
{
    #region using directives

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;
    using Norretor.SQLMon;

    #endregion

    /// <summary>
    /// The user's settings, read once from Settings.xml in the application-data folder (a new set
    /// when there is none) and written back by Save.
    /// </summary>
    public class Settings
    {
        public const String Title = "SQLMon";

        private static Settings instance;

        public ObjectTypes ObjectType { get; set; }

        public Statuses State { get; set; }

        public List<ServerInfo> Servers { get; set; } = new List<ServerInfo>();

        public String LastServer { get; set; }

        public static Settings Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Settings();
                    if (File.Exists(FileName))
                    {
                        using (var stream = File.OpenRead(FileName))
                        {
                            instance = (Settings)new XmlSerializer(typeof(Settings)).Deserialize(stream);
                        }
                    }
                }

                return instance;
            }
        }

        private static String FileName
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Title, "Settings.xml");
            }
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            using (var stream = File.Create(FileName))
            {
                new XmlSerializer(typeof(Settings)).Serialize(stream, this);
            }
        }
    }
}
