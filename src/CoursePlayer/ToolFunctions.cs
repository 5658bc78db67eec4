/*
 * Independent static helpers with no shared state: granting folder access to the Users group,
 * deleting files by pattern or by zero length, hashing text as MD5 hex, stamping a watermark on
 * every PDF page, naming the Windows version, fetching a URL as text, and checking that text is a
 * JSON object or array.
 */
using System;
using System.IO;
using System.Net;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Newtonsoft.Json.Linq;

namespace CoursePlayer
{
    static class ToolFunctions
    {
        /// <summary>
        /// 给Users组设置目录的完全控制权限，失败时返回-1
        /// </summary>
        public static int SetFullControlForUsers(string path, bool inheritToChildren)
        {
            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(path);
                DirectorySecurity security = dirInfo.GetAccessControl();
                // With inheritance, the rule also applies to files and subfolders created beneath
                // the folder. With None, the rule covers only the folder itself.
                InheritanceFlags inheritance = inheritToChildren ? InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit : InheritanceFlags.None;
                // The group is given by its well-known SID, so the rule works whatever the local
                // language calls the Users group.
                SecurityIdentifier users = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                // AddAccessRule adds to the existing access list rather than replacing it.
                security.AddAccessRule(new FileSystemAccessRule(users, FileSystemRights.FullControl, inheritance, PropagationFlags.None, AccessControlType.Allow));
                dirInfo.SetAccessControl(security);
                return 0;
            }
            catch (PlatformNotSupportedException)
            {
                // 没有Windows访问控制列表的系统，无需设置权限
                return 0;
            }
            catch (Exception)
            {
                // Any other failure, such as a missing folder or access denied, gives -1.
                return -1;
            }
        }

        /// <summary>
        /// 删除目录下符合通配符的文件
        /// </summary>
        public static void DeleteFilesWithWildCards(string folder, string pattern)
        {
            if (!Directory.Exists(folder))
            {
                return;
            }
            // The pattern is matched only in the top folder, not in subfolders.
            foreach (string file in Directory.GetFiles(folder, pattern))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception)
                {
                    // 正在使用的文件下次再删除
                }
            }
        }

        /// <summary>
        /// 删除目录（包括子目录）下的0字节文件
        /// </summary>
        public static void DeleteEmptyFiles(string folder)
        {
            if (!Directory.Exists(folder))
            {
                return;
            }
            // The search covers all subfolders. Unlike DeleteFilesWithWildCards, a delete failure
            // here is not caught, so it throws out of the method and skips the remaining files.
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                if (new FileInfo(file).Length == 0)
                {
                    File.Delete(file);
                }
            }
        }

        public static string CalculateMD5(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                // The text is hashed as UTF-8 bytes, and each hash byte becomes two lowercase hex
                // digits, giving 32 characters. For example, byte 10 becomes "0a".
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// 在PDF文件的每一页加上水印文字（覆盖原文件）
        /// </summary>
        public static void AddWaterMarkToPDF(string pdfPath, string waterMark)
        {
            // The whole file is read into memory first, because FileMode.Create below truncates
            // the same path before the stamper writes to it.
            PdfReader reader = new PdfReader(File.ReadAllBytes(pdfPath));
            using (FileStream output = new FileStream(pdfPath, FileMode.Create, FileAccess.Write))
            {
                PdfStamper stamper = new PdfStamper(reader, output);
                // This names a CJK font with a Unicode horizontal encoding, so Chinese watermark
                // text can be drawn. NOT_EMBEDDED leaves the glyphs to the PDF viewer.
                BaseFont font = BaseFont.CreateFont("STSong-Light", "UniGB-UCS2-H", BaseFont.NOT_EMBEDDED);
                PdfGState state = new PdfGState { FillOpacity = 0.3f };
                // iText page numbers start at 1, so the loop runs from 1 to NumberOfPages
                // inclusive.
                for (int i = 1; i <= reader.NumberOfPages; i++)
                {
                    Rectangle page = reader.GetPageSize(i);
                    PdfContentByte content = stamper.GetOverContent(i);
                    content.SaveState();
                    content.SetGState(state);
                    content.BeginText();
                    content.SetFontAndSize(font, 40);
                    content.SetColorFill(BaseColor.Gray);
                    // The text is centred on the page middle and rotated 45 degrees. For a 595 ×
                    // 842 page, the centre is (297.5, 421).
                    content.ShowTextAligned(Element.ALIGN_CENTER, waterMark, page.Width / 2, page.Height / 2, 45);
                    content.EndText();
                    content.RestoreState();
                }
                // Closing the stamper writes the stamped document, so it must happen before the
                // using block disposes the output stream.
                stamper.Close();
            }
            reader.Close();
        }

        public static string GetWindowsVersion()
        {
            Version version = Environment.OSVersion.Version;
            if (version.Major == 10)
            {
                // Windows 11 also reports major version 10, so the build number decides: build
                // 22000 or later gives "11". Under .NET Framework, an application without a
                // manifest declaring newer Windows sees 6.2, which this method reports as "8".
                return version.Build >= 22000 ? "11" : "10";
            }
            if (version.Major == 6)
            {
                switch (version.Minor)
                {
                    case 1: return "7";
                    case 2: return "8";
                    case 3: return "8.1";
                }
            }
            // Any other version returns the full version string, for example "5.1.2600.0".
            return version.ToString();
        }

        /// <summary>
        /// 以GET方式请求URL，返回响应内容；请求失败时返回空字符串
        /// </summary>
        public static string CreateGetHttpResponse(string url)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers.Add("Cache-Control", "no-cache");
                    return client.DownloadString(url);
                }
            }
            catch (Exception)
            {
                // Any failure, whether network, HTTP error status or bad URL, yields an empty
                // string. This cannot be told apart from a successful empty body.
                return string.Empty;
            }
        }

        public static bool IsValidJson(string str)
        {
            // A null argument throws here, outside the try.
            str = str.Trim();
            // Only text wrapped in braces or brackets reaches the parser. Input such as "42" or
            // "true", which JToken.Parse would accept, returns false.
            if (!(str.StartsWith("{") && str.EndsWith("}")) && !(str.StartsWith("[") && str.EndsWith("]")))
            {
                return false;
            }
            try
            {
                JToken.Parse(str);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
