/*
 * Holds a course's ID, calendar ID and name as strings.
 */
namespace CoursePlayer
{
    public class NodeData
    {
        public string CourseId { get; set; }
        public string CalendarId { get; set; }

        public string CourseName { get; set; }
    }
}
