/*
 * Carries the filters, paging and sort choice for one post lookup. Null or empty filters are
 * skipped by the reader. PageSize -1 means every matching post is returned.
 */
namespace BigBlog;

public class BigBlogQuery
{
    public int Page { get; set; }
    public int PageSize { get; set; }

    public string? Category { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }

    public string? Slug { get; set; }

    public BigBlogSortOrder? SortOrder { get; set; }

    /// <summary>
    /// Defaults to page 1 with PageSize -1, so a query built this way returns all posts in Id
    /// order.
    /// </summary>
    public BigBlogQuery() : this(page: 1, pageSize: -1) { }

    public BigBlogQuery(
        int page, int pageSize,
        string? category = null, DateTime? startDate = null, DateTime? endDate = null,
        string? slug = null,
        BigBlogSortOrder? sortOrder = null)
    {
        this.Page = page;
        this.PageSize = pageSize;
        this.Category = category;
        this.StartDate = startDate;
        this.EndDate = endDate;
        this.Slug = slug;
        this.SortOrder = sortOrder;
    }
}
