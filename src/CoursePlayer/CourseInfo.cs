/*
 * Holds a course's ID, name and number, all as strings.
 */
namespace CoursePlayer
{
    public class CourseInfo
    {
        public string ID { get; set; }
        public string CourseName { get; set; }
        public string CourseNum { get; set; }
    }
}
