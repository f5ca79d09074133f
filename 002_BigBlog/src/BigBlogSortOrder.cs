/*
 * Chooses post ordering; Natural, like null, sorts by ascending post Id.
 */
namespace BigBlog;

public enum BigBlogSortOrder
{
    Natural,
    Ascending,
    Descending
}
