/*
 * Exercises the BigBlog library API against a real SQLite file in the per-test temp folder. Most
 * tests seed the same three posts through ThreePosts, then check filtering, paging, sort orders,
 * category loading, single-post lookup, the upgrade of an older Posts table and category
 * de-duplication. The writer returned by ThreePosts serves as the reader too, since the query
 * methods are called on it directly.
 */
using BigBlog;
using BigBlog.Sqlite;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;

/// <summary>The BigBlog library as other programs call it.</summary>
public class LibraryTests : TempFolder
{
    /// <summary>
    /// The first post added gets Id 1, which GetPostAsync(1) relies on. "Old" shares the slug
    /// "spring" with "March" but lies in another year and has no categories, so it is left out of
    /// both the year lookup and the "news" filter.
    /// </summary>
    private async Task<SqliteBigBlogWriter> ThreePosts()
    {
        var writer = new SqliteBigBlogWriter(BlogPath);
        // CreateTablesAsync runs before any AddPostAsync on a fresh file.
        await writer.CreateTablesAsync();
        await writer.AddPostAsync(new BlogPost { Title = "January", Slug = "winter", PostDate = new DateTime(2024, 1, 1), Categories = new[] { "news", "tech" } });
        await writer.AddPostAsync(new BlogPost { Title = "March", Slug = "spring", PostDate = new DateTime(2024, 3, 1), Categories = new[] { "news" } });
        await writer.AddPostAsync(new BlogPost { Title = "Old", Slug = "spring", PostDate = new DateTime(2023, 3, 1) });
        return writer;
    }

    private static IEnumerable<string> Titles(IEnumerable<BlogPost> posts) => posts.Select(p => p.Title);

    [Fact]
    public async Task AddBigBlog_RegistersAReaderOnTheFile()
    {
        await ThreePosts();
        using var services = new ServiceCollection().AddBigBlog(BlogPath).BuildServiceProvider();

        var reader = services.GetRequiredService<IBigBlogReader>();

        // Natural order is insertion order. An empty path is refused at registration with exactly
        // ArgumentNullException, because Assert.Throws does not accept derived types.
        Assert.Equal(new[] { "January", "March", "Old" }, Titles(await reader.GetAllPostsAsync()));
        Assert.Throws<ArgumentNullException>(() => new ServiceCollection().AddBigBlog(""));
    }

    [Fact]
    public async Task QueryPostsAsync_FiltersPagesSortsAndLoadsCategories()
    {
        var blog = await ThreePosts();

        var news = await blog.GetCategoryPostsAsync("news");
        Assert.Equal(new[] { "January", "March" }, Titles(news));
        // Each matched post carries all of its categories, not only the one it was found by.
        Assert.Equal(new[] { "news", "tech" }, news[0].Categories);
        Assert.Equal(new[] { "March" }, Titles(await blog.FindDatedPostsAsync(2024, "spring")));
        // With -1 as the second argument all three posts can come back, so the date window alone
        // does the filtering: 2023-06-01 to 2024-02-01 excludes Old (2023-03-01) and March
        // (2024-03-01).
        Assert.Equal(new[] { "January" }, Titles(await blog.QueryPostsAsync(
            new BigBlogQuery(1, -1, startDate: new DateTime(2023, 6, 1), endDate: new DateTime(2024, 2, 1)))));
        // Page 2 of size 1 in natural order is the second post added, March.
        Assert.Equal(new[] { "March" }, Titles(await blog.QueryPostsAsync(new BigBlogQuery(2, 1))));
        // Ascending sorts by PostDate: Old (2023) before January and March (2024).
        Assert.Equal(new[] { "Old", "January", "March" }, Titles(await blog.QueryPostsAsync(new BigBlogQuery(1, -1, sortOrder: BigBlogSortOrder.Ascending))));
        Assert.Equal(new[] { "March", "January", "Old" }, Titles(await blog.QueryPostsAsync(new BigBlogQuery(1, -1, sortOrder: BigBlogSortOrder.Descending))));
        Assert.Equal(new[] { "January", "March", "Old" }, Titles(await blog.QueryPostsAsync(new BigBlogQuery(1, -1, sortOrder: BigBlogSortOrder.Natural))));
    }

    [Fact]
    public async Task GetPostAsyncAndGetCategoriesAsync_ReadOnePostAndTheCategories()
    {
        var blog = await ThreePosts();

        var post = await blog.GetPostAsync(1);
        Assert.Equal(("January", "winter", new DateTime(2024, 1, 1)), (post.Title, post.Slug, post.PostDate));
        Assert.Equal(new[] { "news", "tech" }, post.Categories);
        // An unknown id gives null rather than an exception.
        Assert.Null(await blog.GetPostAsync(99));
        Assert.Equal(new[] { "news", "tech" }, await blog.GetCategoriesAsync());
    }

    [Fact]
    public async Task CreateTablesAsync_AddsTheDraftColumnToAnOlderPostsTable()
    {
        // Hand-builds a Posts table without a Draft column and disposes the connection before the
        // writer opens the same file.
        using (var connection = new SqliteConnection($"Data Source={BlogPath}"))
        {
            connection.Open();
            using var cmd = connection.CreateCommand();
            cmd.CommandText = "CREATE TABLE Posts (Id INTEGER PRIMARY KEY AUTOINCREMENT, Slug TEXT NOT NULL, Title TEXT NOT NULL, " +
                              "Content TEXT NOT NULL, Summary TEXT, PostDate TEXT NOT NULL)";
            cmd.ExecuteNonQuery();
        }
        var writer = new SqliteBigBlogWriter(BlogPath);

        await writer.CreateTablesAsync();
        // Storing Draft = true only works once CreateTablesAsync has added the missing column to
        // the existing table.
        await writer.AddPostAsync(new BlogPost { Title = "Draft", PostDate = DateTime.Today, Draft = true });

        Assert.True(Assert.Single(await writer.GetAllPostsAsync()).Draft);
    }

    [Fact]
    public async Task AddCategoriesAsync_AddsEachOnceAndRefusesAnEmptyList()
    {
        var writer = new SqliteBigBlogWriter(BlogPath);
        await writer.CreateTablesAsync();

        await writer.AddCategoriesAsync(new[] { "tech", "news", "tech" });

        // "tech, news, tech" comes back as "news, tech": the repeat is stored once and the list is
        // not in insertion order.
        Assert.Equal(new[] { "news", "tech" }, await writer.GetCategoriesAsync());
        // An empty list is rejected with ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => writer.AddCategoriesAsync(Array.Empty<string>()));
    }
}
