using System.IO;
using System.Xml;

namespace thrts
{
    class SaveBattleConfig
    {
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

        private const string Path = @"battleConfig.xml";
        public static void Save()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Config");

            XmlElement q = doc.CreateElement("ServerAddress");
            q.AppendChild(doc.CreateTextNode(ServerAddress.ToString()));
            root.AppendChild(q);

            XmlElement xe2 = doc.CreateElement("ServerPort");
            xe2.AppendChild(doc.CreateTextNode(ServerPort.ToString()));
            root.AppendChild(xe2);

            XmlElement x = doc.CreateElement("Port");
            x.AppendChild(doc.CreateTextNode(Port.ToString()));
            root.AppendChild(x);

            XmlElement xe = doc.CreateElement("Delay");
            xe.AppendChild(doc.CreateTextNode(Delay.ToString()));
            root.AppendChild(xe);

            XmlElement xe1 = doc.CreateElement("Map");
            xe1.AppendChild(doc.CreateTextNode(Map.ToString()));
            root.AppendChild(xe1);

            XmlElement xe5 = doc.CreateElement("Faction");
            xe5.AppendChild(doc.CreateTextNode(Faction.ToString()));
            root.AppendChild(xe5);

            XmlElement xe6 = doc.CreateElement("ComDifficulty");
            xe6.AppendChild(doc.CreateTextNode(ComDifficulty.ToString()));
            root.AppendChild(xe6);

            XmlElement xe8 = doc.CreateElement("StoryDifficulty");
            xe8.AppendChild(doc.CreateTextNode(StoryDifficulty.ToString()));
            root.AppendChild(xe8);
            
            XmlElement xe2_1 = doc.CreateElement("Bomb1");
            xe2_1.AppendChild(doc.CreateTextNode(Bomb1.ToString()));
            root.AppendChild(xe2_1);

            XmlElement xe2_2 = doc.CreateElement("Bomb2");
            xe2_2.AppendChild(doc.CreateTextNode(Bomb2.ToString()));
            root.AppendChild(xe2_2);

            XmlElement xe2_3 = doc.CreateElement("Bomb3");
            xe2_3.AppendChild(doc.CreateTextNode(Bomb3.ToString()));
            root.AppendChild(xe2_3);

            XmlElement xe3 = doc.CreateElement("Mission");
            xe3.AppendChild(doc.CreateTextNode(Mission.ToString()));
            root.AppendChild(xe3);

            XmlElement xe4 = doc.CreateElement("Cheat");
            xe4.AppendChild(doc.CreateTextNode(Cheat.ToString()));
            root.AppendChild(xe4);

            XmlElement xe7 = doc.CreateElement("SaveReplay");
            xe7.AppendChild(doc.CreateTextNode(SaveReplay.ToString()));
            root.AppendChild(xe7);
            doc.AppendChild(root);

            //ファイル保存
            XmlDeclaration xmldecl;

            xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            doc.InsertBefore(xmldecl, root);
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
            if (File.Exists(Path))
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                XmlElement root = doc.CreateElement("Config");
                doc.Load(Path);
                ServerAddress = doc["Config"]["ServerAddress"].GetText();
                ServerPort = doc["Config"]["ServerPort"].GetTextAsInt();
                Delay = doc["Config"]["Delay"].GetTextAsInt();
                Port = doc["Config"]["Port"].GetTextAsInt();
                Map = doc["Config"]["Map"].GetText();
                Faction = doc["Config"]["Faction"].GetText();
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

                Cheat = bool.Parse(doc["Config"]["Cheat"].GetText());
                Mission = doc["Config"]["Mission"].GetText();
                SaveReplay = bool.Parse(doc["Config"]["SaveReplay"].GetText());
            }
        }
    }
}
