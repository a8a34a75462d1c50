/*
 * Battle settings are held as static fields and persisted to battleConfig.xml as one element per
 * setting under a Config root. Save rebuilds the whole document from the current field values and
 * writes it, ignoring any failure to write. Load runs only when the file exists and reads each
 * element back by name, so element order in the file does not matter. For ComDifficulty,
 * StoryDifficulty and the three bomb entries a missing element is tolerated: the difficulties fall
 * back to Easy and Normal, and a missing bomb keeps the field's current value.
 */
using System.IO;
using System.Xml;

namespace thrts
{
    class SaveBattleConfig
    {
        /// <summary>
        /// These initial values stay in effect until Load finds the file, and Save writes them if
        /// nothing has changed them.
        /// </summary>
        public static string Map = "";
        public static bool Cheat = false;
        public static bool SaveReplay = true;
        public static string Faction = "";
        public static string ComDifficulty = "";
        public static string StoryDifficulty = "";
        public static string Bomb1 = "";
        public static string Bomb2 = "";
        public static string Bomb3 = "";
        public static string ServerAddress = "127.0.0.1";
        public static int ServerPort = 37564;
        public static int Port = 37564;
        public static int Delay = 3; //このファイルの読み取りに失敗した場合デフォルトで3にセットされる。
        public static string Mission = "";

        /// <summary>
        /// Relative path, so the file is read and written in the process's current working
        /// directory.
        /// </summary>
        private const string Path = @"battleConfig.xml";
        public static void Save()
        {
            XmlDocument doc = new XmlDocument();
            // Elements are built in a fixed order, but Load reads them by name, so adding or
            // reordering a setting here only needs a matching read in Load.
            XmlElement root = doc.CreateElement("Config");

            XmlElement serverAddressElement = doc.CreateElement("ServerAddress");
            serverAddressElement.AppendChild(doc.CreateTextNode(ServerAddress.ToString()));
            root.AppendChild(serverAddressElement);

            XmlElement serverPortElement = doc.CreateElement("ServerPort");
            serverPortElement.AppendChild(doc.CreateTextNode(ServerPort.ToString()));
            root.AppendChild(serverPortElement);

            XmlElement portElement = doc.CreateElement("Port");
            portElement.AppendChild(doc.CreateTextNode(Port.ToString()));
            root.AppendChild(portElement);

            XmlElement delayElement = doc.CreateElement("Delay");
            delayElement.AppendChild(doc.CreateTextNode(Delay.ToString()));
            root.AppendChild(delayElement);

            XmlElement mapElement = doc.CreateElement("Map");
            mapElement.AppendChild(doc.CreateTextNode(Map.ToString()));
            root.AppendChild(mapElement);

            XmlElement factionElement = doc.CreateElement("Faction");
            factionElement.AppendChild(doc.CreateTextNode(Faction.ToString()));
            root.AppendChild(factionElement);

            XmlElement comDifficultyElement = doc.CreateElement("ComDifficulty");
            comDifficultyElement.AppendChild(doc.CreateTextNode(ComDifficulty.ToString()));
            root.AppendChild(comDifficultyElement);

            XmlElement storyDifficultyElement = doc.CreateElement("StoryDifficulty");
            storyDifficultyElement.AppendChild(doc.CreateTextNode(StoryDifficulty.ToString()));
            root.AppendChild(storyDifficultyElement);
            
            XmlElement bomb1Element = doc.CreateElement("Bomb1");
            bomb1Element.AppendChild(doc.CreateTextNode(Bomb1.ToString()));
            root.AppendChild(bomb1Element);

            XmlElement bomb2Element = doc.CreateElement("Bomb2");
            bomb2Element.AppendChild(doc.CreateTextNode(Bomb2.ToString()));
            root.AppendChild(bomb2Element);

            XmlElement bomb3Element = doc.CreateElement("Bomb3");
            bomb3Element.AppendChild(doc.CreateTextNode(Bomb3.ToString()));
            root.AppendChild(bomb3Element);

            XmlElement missionElement = doc.CreateElement("Mission");
            missionElement.AppendChild(doc.CreateTextNode(Mission.ToString()));
            root.AppendChild(missionElement);

            XmlElement cheatElement = doc.CreateElement("Cheat");
            // bool.ToString writes True or False, which bool.Parse in Load accepts, so Cheat and
            // SaveReplay round-trip.
            cheatElement.AppendChild(doc.CreateTextNode(Cheat.ToString()));
            root.AppendChild(cheatElement);

            XmlElement saveReplayElement = doc.CreateElement("SaveReplay");
            saveReplayElement.AppendChild(doc.CreateTextNode(SaveReplay.ToString()));
            root.AppendChild(saveReplayElement);
            doc.AppendChild(root);

            //ファイル保存
            XmlDeclaration xmldecl;

            // Inserted before the root after the root is attached, so the saved file starts with
            // an XML 1.0 declaration naming UTF-8 encoding.
            xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            doc.InsertBefore(xmldecl, root);
            // Any exception from writing, such as a read-only folder, is swallowed, so Save
            // returns normally whether or not the file was written.
            try
            {
                doc.Save(Path);
            }
            catch
            {
            }
        }
        public static void Load()
        {
            // With no file, every field keeps its current value, including the initial values
            // above.
            if (File.Exists(Path))
            {
                XmlDocument doc = new XmlDocument();
                // Clearing the resolver keeps loading from fetching external DTDs or entities the
                // file may reference.
                doc.XmlResolver = null;
                XmlElement root = doc.CreateElement("Config");
                // There is no try/catch here, so a malformed file, or a Parse failure below,
                // throws out of Load to the caller, and fields assigned before the failure keep
                // their new values.
                doc.Load(Path);
                ServerAddress = doc["Config"]["ServerAddress"].GetText();
                ServerPort = doc["Config"]["ServerPort"].GetTextAsInt();
                Delay = doc["Config"]["Delay"].GetTextAsInt();
                Port = doc["Config"]["Port"].GetTextAsInt();
                Map = doc["Config"]["Map"].GetText();
                Faction = doc["Config"]["Faction"].GetText();
                // An absent element sets ComDifficulty to Easy instead of failing; StoryDifficulty
                // below does the same with Normal.
                if (doc["Config"]["ComDifficulty"] == null)
                {
                    XmlElement xe = doc.CreateElement("ComDifficulty");
                    xe.AppendChild(doc.CreateTextNode("Easy"));
                    root.AppendChild(xe);
                    ComDifficulty = "Easy";
                }
                else
                {
                    ComDifficulty = doc["Config"]["ComDifficulty"].GetText();
                }

                if (doc["Config"]["StoryDifficulty"] == null)
                {
                    XmlElement xe = doc.CreateElement("StoryDifficulty");
                    xe.AppendChild(doc.CreateTextNode("Normal"));
                    root.AppendChild(xe);
                    StoryDifficulty = "Normal";
                }
                else
                {
                    StoryDifficulty = doc["Config"]["StoryDifficulty"].GetText();
                }

                // Unlike the difficulties, an absent bomb element leaves Bomb1 holding whatever it
                // held before, e.g. the empty string if nothing has set it.
                if (doc["Config"]["Bomb1"] == null)
                {
                    XmlElement xe = doc.CreateElement("Bomb1");
                    xe.AppendChild(doc.CreateTextNode(""));
                    root.AppendChild(xe);
                }
                else
                {
                    Bomb1 = doc["Config"]["Bomb1"].GetText();
                }

                if (doc["Config"]["Bomb2"] == null)
                {
                    XmlElement xe = doc.CreateElement("Bomb2");
                    xe.AppendChild(doc.CreateTextNode(""));
                    root.AppendChild(xe);
                }
                else
                {
                    Bomb2 = doc["Config"]["Bomb2"].GetText();
                }

                if (doc["Config"]["Bomb3"] == null)
                {
                    XmlElement xe = doc.CreateElement("Bomb3");
                    xe.AppendChild(doc.CreateTextNode(""));
                    root.AppendChild(xe);
                }
                else
                {
                    Bomb3 = doc["Config"]["Bomb3"].GetText();
                }

                // bool.Parse accepts True or False in any letter case, with surrounding
                // whitespace; anything else, such as 1 or yes, throws FormatException.
                Cheat = bool.Parse(doc["Config"]["Cheat"].GetText());
                Mission = doc["Config"]["Mission"].GetText();
                SaveReplay = bool.Parse(doc["Config"]["SaveReplay"].GetText());
            }
        }
    }
}
