namespace BigBlog;

public class BlogPost
{
    public int Id { get; set; } = default!;

    public string? Slug { get; set; } = null!;

    public string Title { get; set; } = string.Empty;

    public DateTime PostDate { get; set; } = DateTime.MinValue;

    public string? Summary { get; set; } = null!;

    public string? Content { get; set; } = null!;

    public IEnumerable<string> Categories { get; set; } = Enumerable.Empty<string>();

    public bool Draft { get; set; } = false;
}
