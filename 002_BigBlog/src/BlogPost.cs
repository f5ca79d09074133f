/*
 * Holds one post's fields plus its category names. The defaults keep Title, PostDate and
 * Categories non-null before any row is read into it.
 */
namespace BigBlog;

public class BlogPost
{
    public int Id { get; set; }

    public string? Slug { get; set; }

    public string Title { get; set; } = string.Empty;

    public DateTime PostDate { get; set; } = DateTime.MinValue;

    public string? Summary { get; set; }

    public string? Content { get; set; }

    public IEnumerable<string> Categories { get; set; } = Enumerable.Empty<string>();

    public bool Draft { get; set; } = false;
}
