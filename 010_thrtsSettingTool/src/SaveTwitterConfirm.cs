/*
 * Stores three static string fields, access key, access secret and ID, in twitterConfirm.xml in
 * the working directory and reads them back. Save builds a new document with a Confirm root
 * holding one child element per field, adds a UTF-8 declaration, and overwrites the file. Load
 * does nothing when the file is absent. Otherwise it copies each child's text into the matching
 * field, and a missing child leaves that field at its current value. The fields start as empty
 * strings, so Save writes empty elements until values are assigned or loaded.
 */
using System.IO;
using System.Xml;

namespace thrtsSettingTool
{
    class SaveTwitterConfirm
    {
        const string Path = "twitterConfirm.xml";
        public static string accessKey = "";
        public static string accessSecret = "";
        public static string ID = "";
        /// <summary>
        /// Each field must be non-null, because ToString is called on it. Children are written in
        /// the order accessKey, accessSecret, ID.
        /// </summary>
        public static void Save()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement node = doc.CreateElement("Confirm");

            XmlElement item = doc.CreateElement("accessKey");
            item.AppendChild(doc.CreateTextNode(accessKey.ToString()));
            node.AppendChild(item);
            
            item = doc.CreateElement("accessSecret");
            item.AppendChild(doc.CreateTextNode(accessSecret.ToString()));
            node.AppendChild(item);

            item = doc.CreateElement("ID");
            item.AppendChild(doc.CreateTextNode(ID.ToString()));
            node.AppendChild(item);

            doc.AppendChild(node);
            XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            // Inserting the declaration before the root makes it the first node in the saved file.
            doc.InsertBefore(dec, node);
            try
            {
                // Any I/O or XML error from doc.Save propagates to the caller.
                doc.Save(Path);
            }
            catch
            {
                throw;
            }
        }

        public static void Load()
        {
            if (File.Exists(Path))
            {
                XmlDocument doc = new XmlDocument();
                // This element is never attached to doc, so what the missing-element branches
                // append to it is neither read nor saved.
                XmlElement node = doc.CreateElement("Confirm");
                // The file's root must be named Confirm; otherwise doc["Confirm"] is null and the
                // next indexer access throws.
                doc.Load(Path);

                if (doc["Confirm"]["accessKey"] == null)
                {
                    XmlElement item = doc.CreateElement("accessKey");
                    item.AppendChild(doc.CreateTextNode(""));
                    node.AppendChild(item);
                }
                else
                {
                    accessKey = doc["Confirm"]["accessKey"].GetText();
                }

                if (doc["Confirm"]["accessSecret"] == null)
                {
                    XmlElement item = doc.CreateElement("accessSecret");
                    item.AppendChild(doc.CreateTextNode(""));
                    node.AppendChild(item);
                }
                else
                {
                    accessSecret = doc["Confirm"]["accessSecret"].GetText();
                }

                if (doc["Confirm"]["ID"] == null)
                {
                    XmlElement item = doc.CreateElement("ID");
                    item.AppendChild(doc.CreateTextNode(""));
                    node.AppendChild(item);
                }
                else
                {
                    ID = doc["Confirm"]["ID"].GetText();
                }
            }
        }
    }
}
