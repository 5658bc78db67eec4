/*
 * Holds the fixed settings the course player reads at run time: endpoint addresses for login,
 * QR-code login, course lists, version checks and downloads, plus an executable file name,
 * registry key paths, a process-wide trial flag and two sets of image-list indices. Everything
 * except the trial flag is a compile-time const, so each value is copied into the code that uses
 * it when that code is compiled.
 */
using System.Windows.Forms;
using Newtonsoft.Json;

namespace CoursePlayer
{
    /// <summary>
    /// Declared without an access modifier, so it is internal and only code in the same assembly
    /// can read these values; it has no instance members and serves purely as a container of static
    /// values.
    /// </summary>
    class CommonConst
    {
        public const string URL_CHECK_LOGIN_INFO = "http://www.course-portal.example/COS2Z/m_IntegratedMenu/CosApp.aspx?method=login";
        /// <summary>
        /// {0} is a composite-format slot, so this value has to go through string.Format or similar
        /// to fill the path segment after COS; used as is, the braces stay in the address.
        /// </summary>
        public const string URL_CHECK_LOGIN_INFO_FENNOVEX = "http://branch.course-portal.example/COS{0}/m_IntegratedMenu/CosApp.aspx?method=login";

        /// <summary>
        /// These two addresses differ only in the method query value, getUUID versus checkUUID, on
        /// the same endpoint.
        /// </summary>
        public const string URL_QRCODE_LOGIN_GETUUID = "http://www.course-portal.example/COSCenter/CosCenter.aspx?method=getUUID";
        public const string URL_QRCODE_LOGIN_CHECKUUID = "http://www.course-portal.example/COSCenter/CosCenter.aspx?method=checkUUID";

        public const string URL_CHECK_VELRAVO_LOGIN_INFO = "https://school.partner-portal.example/COS/m_IntegratedMenu/CosApp.aspx?method=login";

        /// <summary>
        /// Each CHINA constant in this group has a GLOBAL twin with the same role that differs only
        /// in host or port, so adding a region means adding a matching constant for each role.
        /// </summary>
        public const string URL_CHECK_CMS_LOGIN_INFO_CHINA = "http://203.0.113.10:8088/CosClass.aspx?method=loginJP";
        public const string URL_CHECK_CMS_LOGIN_INFO_GLOBAL = "http://203.0.113.20:9099/CosClass.aspx?method=loginJP";
        public const string URL_CMS_URL_CHINA = "http://203.0.113.20:97/#/login";
        public const string URL_CMS_URL_GLOBAL = "http://203.0.113.20:9097/#/login";



        /// <summary>
        /// All three course-list addresses call the same method value, getCourseLicenseForTv, on
        /// different hosts and ports.
        /// </summary>
        public const string URL_GET_COURSE_LIST_TODAY = "http://www.course-portal.example/COSCenter/CosCenter.aspx?method=getCourseLicenseForTv";
        public const string URL_GET_COURSE_LIST_TODAY_CMS_CHINA = "http://203.0.113.10:8099/CosCenter.aspx?method=getCourseLicenseForTv";
        public const string URL_GET_COURSE_LIST_TODAY_CMS_GLOBAL = "http://203.0.113.10:9096/CosCenter.aspx?method=getCourseLicenseForTv";

        public const string URL_CHECK_CURRICULUM_NEW_VERSION  = "http://cc.course-portal.example/CosCenter.aspx?method=getCoursePlatformCurriculumVersion";
        public const string URL_CHECK_PLATFORM_NEW_VERSION = "http://cc.course-portal.example/CosCenter.aspx?method=getCoursePlatformVersion";

        public const string URL_LORRITIX_LEARNING_CARD = "http://www.course-portal.example/#/office/wlswCardPage";
        public const string URL_LORRITIX_CES = "http://www.course-portal.example/#/wlswpcxt";
        public const string URL_LORRITIX_ADT = "http://www.course-portal.example/#/activityManagementRateH5";


        /// <summary>
        /// Ends without a trailing slash, so any file name joined to it needs its own separator.
        /// </summary>
        public const string URL_ALICLOUD_OSS_COURSE_DOWNLOAD = "http://downloads.course-portal.example/Courses";
        public const string URL_LORRITIX_COURSE_PLATFORM_CH_DOWNLOAD = "http://downloads.course-portal.example/course_platform_installer_ch.zip";
        public const string URL_LORRITIX_COURSE_PLATFORM_EN_DOWNLOAD = "http://downloads.course-portal.example/course_platform_installer_en.zip";
        public const string URL_LORRITIX_COURSE_PLATFORM_JP_DOWNLOAD = "http://downloads.course-portal.example/partner_course_platform_installer_jp.zip";


        public const string URL_LORRITIX_GAME_DOWNLOAD = "http://games.course-portal.example/gameDownload/game.zip";
        public const string URL_LORRITIX_CLOUD_DISK_DOWNLOAD = "https://download-center.course-portal.example/cloud_disk_installer.zip";

        /// <summary>
        /// Ends with "method=", so it is only a prefix and becomes a complete request once a method
        /// name is concatenated after it.
        /// </summary>
        public const string URL_BEECLASSROOM = "http://www.course-portal.example/COSCLASS/BeeClassRoom/CosClass.aspx?method=";       //新版在线直播课堂

        public const string BEECLASSROOM = "http://www.course-portal.example/#/loginfbwl";       //新版在线直播课堂－动态设置课程
        /// <summary>
        /// Ends with "courseID=", so the course ID is appended directly to this string to form the
        /// request.
        /// </summary>
        public const string BEECLASSROOM_QRURL = "https://schoolapi.course-portal.example/train-web-api/QRCodeMessage/getQRURL?courseID=";

        //登录是否试用
        public static bool IS_TRIAL;

        /// <summary>
        /// A bare file name with no directory part.
        /// </summary>
        public const string APP_NAME_CLOUDDISK = "蜂堡云盘.exe";
        /// <summary>
        /// Registry subkey paths relative to a hive; the verbatim @ strings keep the backslashes
        /// literal, and both keys share the same parent key.
        /// </summary>
        public const string REGISTRY_KEY = @"Software\Jallatra\CoursePlayer";
        public const string REGISTRY_KEY_CLOUDDISK = @"Software\Jallatra\CloudDisk";


        //定义图片列表
        public const int ICON_FROG = 0;
        /// <summary>
        /// Indices into the first image list, running 0 to 14 without gaps; each value has to match
        /// the position of its image in that list, so reordering the images means renumbering here.
        /// </summary>
        public const int ICON_COMPUTER = 1;
        public const int ICON_FOLDER = 2;
        public const int ICON_VIDEO = 3;
        public const int ICON_PDF = 4;
        public const int ICON_PICLIST = 5;
        public const int ICON_PIC = 6;
        public const int ICON_WORD = 7;
        public const int ICON_PPT = 8;
        public const int ICON_EXCEL = 9;
        public const int ICON_TXT = 10;
        public const int ICON_URL = 11;
        public const int ICON_NONE = 12;
        public const int ICON_ADTQRCODE = 13;
        public const int ICON_EXCLAMATION = 14;

        /// <summary>
        /// A second, separate numbering that restarts at 0, so these indices refer to a different
        /// image list and overlap the values above (ICON_FILE_PLATFORM equals ICON_FROG); separator
        /// entries hold slots 1, 4 and 7 too, so every slot, separators included, has a constant.
        /// </summary>
        public const int ICON_FILE_PLATFORM = 0;
        public const int ICON_SEPERATOR_1 = 1;
        public const int ICON_WLSW_CARD = 2;
        public const int ICON_WLSW_CES = 3;
        public const int ICON_SEPERATOR_2 = 4;
        public const int ICON_BEECLASS_START_BEECLASS = 5;
        public const int ICON_BEECLASS_START_CLOUDDISK = 6;
        public const int ICON_SEPERATOR_3 = 7;
        public const int ICON_TOOL_CMS = 8;
        public const int ICON_TOOL_OPTION = 9;
    }
}
