/*
 * Read side: filtered post lists, one post by Id, category names.
 */
namespace BigBlog;

public interface IBigBlogReader
{
    Task<IReadOnlyList<BlogPost>> QueryPostsAsync(BigBlogQuery query);
    Task<BlogPost> GetPostAsync(int id);
    Task<IReadOnlyList<string>> GetCategoriesAsync();
}
