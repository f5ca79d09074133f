/*
 * Adds shortcuts over IBigBlogReader.QueryPostsAsync. Each one builds an unpaged BigBlogQuery with
 * the matching filters and passes it on.
 */
namespace BigBlog;

public static class BigBlogReaderExtensions
{
    public static Task<IReadOnlyList<BlogPost>> GetAllPostsAsync(this IBigBlogReader blog)
    {
        ArgumentNullException.ThrowIfNull(blog);

        var query = new BigBlogQuery();
        return blog.QueryPostsAsync(query);
    }

    public static Task<IReadOnlyList<BlogPost>> GetCategoryPostsAsync(this IBigBlogReader blog, string category)
    {
        ArgumentNullException.ThrowIfNull(blog);

        var query = new BigBlogQuery(page: 1, pageSize: -1, category: category);
        return blog.QueryPostsAsync(query);
    }

    public static Task<IReadOnlyList<BlogPost>> FindDatedPostsAsync(this IBigBlogReader blog, int year, string slug)
    {
        ArgumentNullException.ThrowIfNull(blog);

        var startDate = new DateTime(year, 1, 1);
        // Subtracting one second sets the end of the range to the last second of the year, so year
        // Y covers Y-01-01 00:00:00 through Y-12-31 23:59:59 inclusive.
        var endDate = startDate.AddYears(1).AddSeconds(-1);
        var query = new BigBlogQuery(page: 1, pageSize: -1, startDate: startDate, endDate: endDate, slug: slug);
        return blog.QueryPostsAsync(query);
    }
}
