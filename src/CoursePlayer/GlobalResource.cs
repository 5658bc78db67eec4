/*
 * Resolves UI text and settings from a language.xml file in the application folder, with defaults
 * when the file is absent or unreadable. IsGlobalVersion gates the other two lookups: GetLanguage
 * answers Chinese unless the build is global, and GetVerificationMethod answers cms when it is.
 * GetString uses GetLanguage to pick a translation file and looks up a word element by its key
 * attribute. None of the methods throws: each turns exceptions into a fixed fallback or, in
 * GetString's case, the exception message.
 */
using System;
using System.Xml;
using System.IO;

namespace CoursePlayer
{
    public class GlobalResource
    {
        public static string GetString(String key)
        {
            try
            {
                string lang = GetLanguage();

                // In Chinese mode the key itself is the display text, so no translation file is
                // read.
                if (lang.Equals("Chinese"))
                    return key;

                XmlDocument doc = new XmlDocument();

                // Only Japanese and English load a translation file.
                if (lang.Equals("Japanese"))
                    doc.Load(Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), "language.jp.xml"));
                else if (lang.Equals("English"))
                    doc.Load(Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), "language.en.xml"));

                XmlNode node = null;
                foreach (XmlNode word in doc.SelectNodes("//word"))
                {
                    XmlAttribute keyAttribute = word.Attributes != null ? word.Attributes["key"] : null;
                    if (keyAttribute != null && keyAttribute.Value == key)
                    {
                        node = word;
                        break;
                    }
                }

                // The first word element whose key attribute equals the key wins, and no match
                // yields the literal "Key not found".
                if (node != null)
                    return node.InnerText;
                else
                    return "Key not found";

            }
            catch(Exception ex)
            {
                return ex.Message;
            }
        }

        public static string GetLanguage()
        {
            try
            {
                if(!IsGlobalVersion())
                {
                    return "Chinese";
                }
                string strPath = Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), "language.xml");

                // A missing file already made IsGlobalVersion return true above, so this check
                // still falls back to Chinese.
                if (!File.Exists(strPath))
                    return "Chinese";

                XmlDocument doc = new XmlDocument();

                doc.Load(strPath);
                string lang = doc.SelectSingleNode("/LangSettings/CurrentLanguage").InnerText;

                return lang;
            }
            catch (Exception ex)
            {
                return "Chinese";
            }
        }

        public static string GetVerificationMethod()
        {
            try
            {
                if (IsGlobalVersion())
                {
                    return "cms";
                }
                string strPath = Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), "language.xml");

                if (!File.Exists(strPath))
                    return "cos";

                XmlDocument doc = new XmlDocument();

                doc.Load(strPath);
                // The value is lowercased, so Cos in the file becomes cos; a missing Verification
                // node throws and yields the empty string.
                string cos = doc.SelectSingleNode("/LangSettings/Verification").InnerText.ToLower();

                return cos;
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        public static bool IsGlobalVersion()
        {
            try
            {
                string strPath = Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), "language.xml");

                if (!File.Exists(strPath))
                    return true;

                XmlDocument doc = new XmlDocument();

                doc.Load(strPath);
                string isGlobalVersion = doc.SelectSingleNode("/LangSettings/IsGlobalVersion").InnerText;
                // Only a value of no, in any letter case, marks the build as not global; a missing
                // file, a missing node or any load error counts as global.
                if(isGlobalVersion.ToLower().Equals("no"))
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                return true;
            }
        }
    }
}
