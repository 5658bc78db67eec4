// Stands in for the course portal's services (sign-in, licences, versions, lecture-hall API,
// course storage, pages and installers): every answer is computed per request from the data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Portal
{
    public sealed class Routes
    {
        const string Json = "application/json; charset=utf-8";
        readonly string data;

        public Routes(string dataDir) { data = dataDir; }

        public Response Handle(Request r)
        {
            string p = r.Path.ToLowerInvariant(), m = r.Q("method").ToLowerInvariant();
            if (p.Contains("/../") || p.EndsWith("/..")) return Response.NotFound(p);
            if (p.EndsWith("/cosapp.aspx") && m == "login") return Login(r, "cos");
            if (p.EndsWith("/cosclass.aspx") && m == "loginjp") return Login(r, "cms");
            if (p.EndsWith(".aspx"))
                switch (m)
                {
                    case "getcourselicensefortv": return Licence(r);
                    case "getcourseplatformversion": return Version("platform");
                    case "getcourseplatformcurriculumversion": return Version("curriculum");
                    case "getmycreateclasscourse": return Courses(Lecture()["classCourses"]?[r.Q("cosNum")]);
                    case "getplatformcourse": return Courses(Lecture()["platformCourses"]);
                    case "getcalendartype": return CalendarTypes(r);
                    case "getcalendarbycourseid": return Calendars(r);
                    case "getcoursefiles": return CourseFiles(r);
                }
            if (p.EndsWith("/qrcodemessage/getqrurl")) return Qr(r);
            if (p.StartsWith("/courses_series_definition/") || p == "/courses_trial.json") return File(p, false, p.EndsWith(".json") ? Json : null);
            if (p.StartsWith("/courses/")) return File(p, true, null);
            if (p.StartsWith("/uploads/")) return File(p, false, null);
            if (p.EndsWith(".html")) return File("/pages/" + p.Substring(p.LastIndexOf('/') + 1), false, "text/html; charset=utf-8");
            if (p == "/") return File("/pages/index.html", false, "text/html; charset=utf-8");
            if (p.EndsWith(".zip")) return Find(p) != null ? File(p, false, null) : Zip(p.Substring(p.LastIndexOf('/') + 1));
            return Response.NotFound(r.Host + r.Path);
        }

        /// <summary>Parses JSON, skipping comments (each data file starts with one) and keeping date strings as written.</summary>
        static JToken Parse(string json)
        {
            using (var r = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
                return JToken.ReadFrom(r, new JsonLoadSettings { CommentHandling = CommentHandling.Ignore });
        }
        JToken Load(string name) => Parse(System.IO.File.ReadAllText(Path.Combine(data, name), Encoding.UTF8));
        JObject Lecture() => (JObject)Load("lecture.json");
        static Response Answer(object o) => Response.Text(JsonConvert.SerializeObject(o), Json);

        // ---- sign-in, licences, versions ----

        Response Login(Request r, string method)
        {
            bool cms = method == "cms";
            var acc = Load("accounts.json").FirstOrDefault(a =>
                string.Equals((string)a["account"], r.Q("account"), StringComparison.OrdinalIgnoreCase) && (string)a["method"] == method);
            if (acc == null || r.Q("account") == "")
                return Answer(new { ret = "0", msg = cms ? "Unknown account" : "账号不存在" });
            if (!string.Equals(Md5((string)acc["password"]), r.Q("password").Trim(), StringComparison.OrdinalIgnoreCase))
                return Answer(new { ret = "0", msg = cms ? "Wrong password" : "密码错误" });
            return Answer(new { ret = "1", msg = "", cosNum = (string)acc["cosNum"], staffID = (string)acc["staffID"], staffName = (string)acc["staffName"] });
        }

        static string Md5(string s)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("x2")));
        }

        Response Licence(Request r)
        {
            var acc = Load("accounts.json").FirstOrDefault(a => (string)a["cosNum"] == r.Q("cosNum"));
            var list = acc == null ? new object[0] : acc["courses"].Select(c => (object)new { CourseNum = (string)c }).ToArray();
            return Answer(new { data = list });
        }

        Response Version(string which)
        {
            var v = Load("versions.json")[which];
            return Answer(new { Ret = "1", Data = new[] { new { Id = (int)v["Id"], VersionNum = (string)v["VersionNum"], ReleaseDate = (string)v["ReleaseDate"] } } });
        }

        // ---- lecture hall (tabs 2 and 3) ----

        static Response Courses(JToken list) =>
            Answer(new { data = (list ?? new JArray()).Select(c => new { ID = (string)c["ID"], CourseName = (string)c["CourseName"], CourseNum = (string)c["CourseNum"] }) });

        static bool Is(JToken t, string key, string value) => string.Equals((string)t[key], value, StringComparison.OrdinalIgnoreCase);

        /// <summary>The date of a calendar (month/day of the current year plus yearOffset), null when undated.</summary>
        static DateTime? DateOf(JToken cal) =>
            cal["month"] == null ? (DateTime?)null
                : new DateTime(DateTime.Now.Year + ((int?)cal["yearOffset"] ?? 0), (int)cal["month"], (int?)cal["day"] ?? 1);

        /// <summary>Types of the asked kind that label at least one calendar of the course (dated or undated per isLinkDate).</summary>
        Response CalendarTypes(Request r)
        {
            var lec = Lecture();
            string kind = r.Q("type").Equals("ActivityType", StringComparison.OrdinalIgnoreCase) ? "activity" : "course";
            var cals = lec["calendars"].Where(c => Is(c, "courseID", r.Q("courseID")) && (string)c["kind"] == kind).ToList();
            if (kind == "course" && r.Q("isLinkDate") != "")
                cals = cals.Where(c => (DateOf(c) != null) == (r.Q("isLinkDate") == "1")).ToList();
            var types = lec["types"].Where(t => (string)t["kind"] == kind && cals.Any(c => (int)c["typeId"] == (int)t["type_id"]))
                .OrderBy(t => (int)t["type_sortCode"])
                .Select(t => new { type_id = (int)t["type_id"], type_name = (string)t["type_name"], type_showtype = (string)t["type_showtype"], type_sortCode = (int)t["type_sortCode"] });
            return Answer(types);
        }

        Response Calendars(Request r)
        {
            string kind = r.Q("type").Equals("ACTIVITY", StringComparison.OrdinalIgnoreCase) ? "activity" : "course";
            DateTime? from = ParseDate(r.Q("dateFrom")), to = ParseDate(r.Q("dateTo"));
            bool dated = from != null || to != null;
            var list = Lecture()["calendars"].Where(c =>
            {
                if (!Is(c, "courseID", r.Q("courseID")) || (string)c["kind"] != kind) return false;
                if (r.Q("typeID") != "" && ((int)c["typeId"]).ToString() != r.Q("typeID")) return false;
                DateTime? d = DateOf(c);
                if (!dated) return d == null;
                return d != null && (from == null || d >= from) && (to == null || d <= to);
            }).OrderBy(c => DateOf(c) ?? DateTime.MinValue);
            return Answer(new { data = list.Select(c => new { CalendarName = (string)c["CalendarName"], ID = (string)c["ID"], TargetSettingNum = (int?)c["TargetSettingNum"] ?? 0, CalendarDate = DateOf(c)?.ToString("yyyy-MM-dd") ?? "" }) });
        }

        static DateTime? ParseDate(string s) =>
            DateTime.TryParseExact(s, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : (DateTime?)null;

        /// <summary>Files of a calendar of the course; a file with "Pictures" gets its Path as a JSON list of {"Path": url}.</summary>
        Response CourseFiles(Request r)
        {
            var lec = Lecture();
            var cal = lec["calendars"].FirstOrDefault(c => Is(c, "ID", r.Q("calendarID")) && Is(c, "courseID", r.Q("courseID")));
            var files = cal == null ? new JArray() : (lec["files"][(string)cal["ID"]] ?? new JArray());
            return Answer(new
            {
                data = files.Select(f => new
                {
                    FileName = (string)f["FileName"],
                    Path = f["Pictures"] != null ? JsonConvert.SerializeObject(f["Pictures"].Select(u => new { Path = (string)u })) : (string)f["Path"],
                    Type = (string)f["Type"]
                })
            });
        }

        Response Qr(Request r)
        {
            var lec = Lecture();
            var all = (lec["platformCourses"] ?? new JArray()).Concat(((JObject)lec["classCourses"]).Properties().SelectMany(p => p.Value));
            var course = all.FirstOrDefault(c => Is(c, "ID", r.Q("courseID")));
            string url = "http://www.coursehub.example/pages/course_guide.html?courseID=" + Uri.EscapeDataString(r.Q("courseID")) +
                         (course == null ? "" : "&courseNum=" + Uri.EscapeDataString((string)course["CourseNum"]));
            return Answer(new { url });
        }

        // ---- files and installers ----

        /// <summary>Resolves a URL path to a file under the data folder, matching each name case-insensitively.</summary>
        string Find(string urlPath)
        {
            string cur = data;
            foreach (string part in urlPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (part == ".." || part == ".") return null;
                string exact = Path.Combine(cur, part);
                if (Directory.Exists(exact) || System.IO.File.Exists(exact)) { cur = exact; continue; }
                if (!Directory.Exists(cur)) return null;
                cur = Directory.EnumerateFileSystemEntries(cur).FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase));
                if (cur == null) return null;
            }
            return System.IO.File.Exists(cur) ? cur : null;
        }

        Response File(string urlPath, bool xor, string type)
        {
            string f = Find(urlPath);
            if (f == null) return Response.NotFound(urlPath);
            byte[] body = System.IO.File.ReadAllBytes(f);
            if (xor)   // courseware is stored with its first 2048 bytes XOR 255
                for (int i = 0; i < Math.Min(2048, body.Length); i++) body[i] ^= 255;
            if (type == Json)   // data jsons carry a leading comment: answer them as plain JSON
                return Response.Text(Parse(Encoding.UTF8.GetString(body)).ToString(Formatting.Indented), Json);
            if (type == null && f.EndsWith(".txt", StringComparison.OrdinalIgnoreCase) && !xor) type = "text/plain; charset=utf-8";
            return new Response { ContentType = type ?? "application/octet-stream", Body = body };
        }

        static Response Zip(string name) => new Response { Body = SampleMedia.InstallerZip(name) };
    }
}
