/*
 * News alerts as the server pages them, and the request that marks some of them as read.
 */
namespace Elbeto.Admin.Base.Dtos
{
    public class NewsAlertDto
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public bool? IsRead { get; set; }
        public DateTime? PublishedOn { get; set; }
        public DateTime? ValidTill { get; set; }
    }

    public class NewsAlertWrapper
    {
        public NewsAlertDto NewsAlert { get; set; }
    }

    public class PagedResultDto<T>
    {
        public int TotalCount { get; set; }
        public IEnumerable<T> Items { get; set; }
    }

    public class MarkNewsAlertAsReadDto
    {
        public List<int> NewsAlertIds { get; set; }
        public string MachineName { get; set; }
    }
}
