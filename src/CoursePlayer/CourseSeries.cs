/*
 * Downloads the course series definition JSON from a fixed address into a file beside the
 * application. It then rewrites that file in encrypted form and parses the downloaded text into
 * MediaSeries entries. getAllMediaSeriesList reports failure through its out errMsg and a null
 * result instead of throwing, and it disposes the WebClient in every case.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;    

namespace CoursePlayer
{
    class CourseSeries
    {
        public List<MediaSeries> getAllMediaSeriesList(out string errMsg)
        {
            errMsg = "";

            string strURL = "http://course-platform.example/Courses";
            int i = strURL.LastIndexOf("Courses");
            
            string coursesSeriesDef = "courses_series_definition.json";
            strURL = strURL.Substring(0, i);
            strURL = strURL + "/Courses_Series_Definition/" + coursesSeriesDef;
            string m_strPath = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + "\\Courses_Series_Definition\\courses_series_definition.json";
            WebClient client = new WebClient();
            try
            {
                // The no-cache headers ask caches along the way for a fresh copy rather than a
                // stored one.
                client.Headers.Add("Cache-Control", "no-cache");
                client.Headers.Add("Pragma", "no-cache");
                client.DownloadFile(new Uri(strURL), m_strPath);
                // The plain text is read back before encryption, so the file on disk is
                // overwritten with the encrypted form while the parsing below uses the plain copy
                // in memory.
                string content = File.ReadAllText(m_strPath);
                string encryptedContent = EncryptStringHelper.Encrypt(content, "<encryption-password>");
                File.WriteAllText(m_strPath, encryptedContent);

                

                var jsonObject = JObject.Parse(content);

                foreach (var record in jsonObject)
                {
                    JToken values = record.Value;
                    List<MediaSeries> list = new List<MediaSeries>();

                    foreach (JObject media in values["media"].Value<JArray>())
                    {
                        string name = media["name"].Value<string>();
                        string courseNum = media["courseNum"].Value<string>();
                        string image = media["image"].Value<string>();
                        string json = media["json"].Value<string>();
                        string provider = media["provider"].Value<string>();

                        MediaSeries m = new MediaSeries(name,courseNum,image,json, provider);

                        list.Add(m);
                    
                    }

                    // Returns inside the first pass of the outer loop, so only the first top-level
                    // property's media array becomes the result; a JSON object with no properties
                    // falls through to null.
                    return list;
                }
            }
            catch (Exception ex)
            {
                // A download, file or parse failure leaves its message in errMsg and ends with
                // null.
                errMsg = (ex.Message);
            }
            finally
            {
                client.Dispose();
            }
            return null;

        }
    }

    class MediaSeries
    {
        public string Name { get; set; }
        public string CourseNum { get; set; }
        public string Image { get; set; }
        public string Json { get; set; }
        public string Provider { get; set; }

        public MediaSeries(string name, string courseNum, string image, string json, string provider)
        {
            this.Name = name;
            this.CourseNum = courseNum;
            this.Image = image;
            this.Json = json;
            this.Provider = provider;
        }
    }
}
