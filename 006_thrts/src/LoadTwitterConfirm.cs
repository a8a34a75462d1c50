/*
 * Keeps three static string values in memory and persists them to an XML file in the current
 * working directory under a Confirm root element. Save rebuilds the whole document from the fields
 * each time. Load copies back only the elements present in the file and leaves a field unchanged
 * when its element is missing.
 */
using System.IO;
using System.Xml;

namespace thrts
{
    /// <summary>
    /// OAuth認証で用いる3つの値を扱うクラスです。
    /// </summary>
    class LoadTwitterConfirm
    {
        /// <summary>
        /// twitterConfirm.xmlが出力されるパス。
        /// ツール実行中のカレントパス
        /// </summary>
        const string Path = "twitterConfirm.xml";

        /// <summary>
        /// These start empty and stay empty until Load finds the file or code assigns them.
        /// </summary>
        public static string accessKey = "";
        public static string accessSecret = "";
        public static string ID = "";

        /// <summary>
        /// twitterConfirm.xmlにOAuth認証で用いる3つの値を設定します。
        /// </summary>
        public static void Save()
        {
            
            XmlDocument doc = new XmlDocument();
            XmlElement Confirm = doc.CreateElement("Confirm");

            XmlElement TwitterAccessKey = doc.CreateElement("accessKey");
            TwitterAccessKey.AppendChild(doc.CreateTextNode(LoadTwitterConfirm.accessKey.ToString()));
            Confirm.AppendChild(TwitterAccessKey);

            XmlElement TwitterAccessSecret = doc.CreateElement("accessSecret");
            TwitterAccessSecret.AppendChild(doc.CreateTextNode(LoadTwitterConfirm.accessSecret.ToString()));
            Confirm.AppendChild(TwitterAccessSecret);

            XmlElement TwitterID = doc.CreateElement("ID");
            TwitterID.AppendChild(doc.CreateTextNode(LoadTwitterConfirm.ID.ToString()));
            Confirm.AppendChild(TwitterID);

            // The root has to be attached before the declaration can be inserted ahead of it.
            doc.AppendChild(Confirm);

            XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            doc.InsertBefore(dec, Confirm);

            // Any exception from writing is caught and dropped, so a failed save returns normally
            // and the caller gets no sign of it.
            try
            {
                doc.Save(Path);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 現在の場所にある twitterConfirm.xml をもとにOAuth認証で用いる3つの値を読み込みます。
        /// </summary>
        public static void Load()
        {

            // When the file is absent, nothing is read and all three fields keep their current
            // values.
            if (File.Exists(Path) == true)
            {
                XmlDocument doc = new XmlDocument();
                XmlElement Confirm = doc.CreateElement("Confirm");

                //ファイル読み込み
                doc.Load(Path);

                // doc["Confirm"] is indexed without a check, so a file whose root element is not
                // Confirm throws a NullReferenceException here; malformed XML has already thrown
                // from doc.Load.
                if (doc["Confirm"]["accessKey"] == null)
                {
                    XmlElement TwitterAccessKey = doc.CreateElement("accessKey");
                    TwitterAccessKey.AppendChild(doc.CreateTextNode(""));
                    Confirm.AppendChild(TwitterAccessKey);
                }
                else
                {
                    // Each present element overwrites its field, and the three checks are
                    // independent, so a file holding only ID updates just ID.
                    accessKey = doc["Confirm"]["accessKey"].GetText();
                }

                if (doc["Confirm"]["accessSecret"] == null)
                {
                    XmlElement TwitterAccessSecret = doc.CreateElement("accessSecret");
                    TwitterAccessSecret.AppendChild(doc.CreateTextNode(""));
                    Confirm.AppendChild(TwitterAccessSecret);

                }
                else
                {
                    accessSecret = doc["Confirm"]["accessSecret"].GetText();
                }

                if (doc["Confirm"]["ID"] == null)
                {
                    XmlElement TwitterID = doc.CreateElement("ID");
                    TwitterID.AppendChild(doc.CreateTextNode(""));
                    Confirm.AppendChild(TwitterID);

                }
                else
                {
                    ID = doc["Confirm"]["ID"].GetText();
                }
            }

    }
    }
}
