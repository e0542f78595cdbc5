/*
 * A project the user can track time against, and a plain name/value pair the server lists.
 */
namespace Elbeto.Admin.Base.Dtos
{
    public class ProjectDetailsDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public double TotalTime { get; set; }
        public string Status { get; set; }
    }

    public class NameValueDto
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class ApiResponseWrapper<T>
    {
        public T Result { get; set; }
    }
}
