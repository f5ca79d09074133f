/*
 * Adds schema creation and inserts of posts and categories to reading.
 */
namespace BigBlog;

public interface IBigBlogWriter : IBigBlogReader
{
    Task CreateTablesAsync();
    Task AddPostAsync(BlogPost post);
    Task AddCategoriesAsync(string[] categories);
}
