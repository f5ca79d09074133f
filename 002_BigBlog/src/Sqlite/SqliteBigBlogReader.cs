/*
 * Reads posts and categories from a SQLite file and opens a new connection for each public call.
 * QueryPostsAsync builds SQL from whichever BigBlogQuery filters are set and binds each value as a
 * parameter. ReadBlogPost then maps each row, and GetCategoriesForPostAsync fills in its
 * categories on the same open connection. GetPostAsync uses the same mapping for a single Id, and
 * GetCategoriesAsync lists all category names.
 */
using Microsoft.Data.Sqlite;

namespace BigBlog.Sqlite;

public class SqliteBigBlogReader : IBigBlogReader
{
    /// <summary>
    /// Set once in the constructor and read by every method, including those of
    /// SqliteBigBlogWriter, which derives from this class.
    /// </summary>
    protected readonly string _connectionString;

    public SqliteBigBlogReader(string dbPath) =>
        _connectionString = $"Data Source={dbPath}";

    public string ConnectionString => _connectionString;

    public async Task<IReadOnlyList<BlogPost>> QueryPostsAsync(BigBlogQuery query)
    {
        var posts = new List<BlogPost>();

        using var connection = new SqliteConnection(ConnectionString);
        await connection.OpenAsync();

        var sql = @"
                SELECT p.Id, p.Slug, p.Title, p.Content, p.Summary, p.PostDate, p.Draft
                FROM Posts p
            ";
        var whereClauses = new List<string>();
        var parameters = new List<SqliteParameter>();

        // Category filter via join
        if (!string.IsNullOrEmpty(query.Category))
        {
            sql += @"
                    INNER JOIN PostCategories pc ON p.Id = pc.PostId
                    INNER JOIN Categories c ON pc.CategoryId = c.Id
                ";

            whereClauses.Add("c.Name = @Category");
            parameters.Add(new SqliteParameter("@Category", query.Category));
        }

        if (query.StartDate.HasValue)
        {
            whereClauses.Add("p.PostDate >= @StartDate");
            // Dates are bound as text in the same format AddPostAsync stores, so SQLite's string
            // comparison puts them in date order.
            parameters.Add(new SqliteParameter("@StartDate", query.StartDate.Value.ToString("yyyy-MM-dd HH:mm:ss")));
        }

        if (query.EndDate.HasValue)
        {
            whereClauses.Add("p.PostDate <= @EndDate");
            parameters.Add(new SqliteParameter("@EndDate", query.EndDate.Value.ToString("yyyy-MM-dd HH:mm:ss")));
        }

        if (!string.IsNullOrEmpty(query.Slug))
        {
            whereClauses.Add("p.Slug = @Slug");
            parameters.Add(new SqliteParameter("@Slug", query.Slug));
        }

        // The clauses are joined with AND, so a post must meet every filter that was set.
        if (whereClauses.Count > 0)
        {
            sql += " WHERE " + string.Join(" AND ", whereClauses);
        }

        // Null and Natural both fall to the default arm, which orders by ascending Id.
        sql += query.SortOrder switch
        {
            BigBlogSortOrder.Ascending => " ORDER BY p.PostDate ASC",
            BigBlogSortOrder.Descending => " ORDER BY p.PostDate DESC",
            _ => " ORDER BY p.Id ASC"
        };

        // PageSize -1 returns all rows. Otherwise Page 3 with PageSize 10 gives LIMIT 10 OFFSET
        // 20, and a Page below 1 is treated as 1.
        if (query.PageSize != -1)
        {
            sql += " LIMIT @Limit OFFSET @Offset";
            parameters.Add(new SqliteParameter("@Limit", query.PageSize));
            int pageNumber = Math.Max(1, query.Page);
            int pageSize = Math.Max(1, query.PageSize);
            parameters.Add(new SqliteParameter("@Offset", (pageNumber - 1) * pageSize));
        }

        using var cmd = connection.CreateCommand();
        cmd.CommandText = sql;
        foreach (var p in parameters)
            cmd.Parameters.Add(p);

        using var reader = await cmd.ExecuteReaderAsync();
        // For each post row, a second query runs on the same connection while this reader is still
        // open, so each post costs one extra query.
        while (reader.Read())
        {
            var post = ReadBlogPost(reader);
            post.Categories = await GetCategoriesForPostAsync(connection, post.Id);
            posts.Add(post);
        }

        return posts;
    }

    public async Task<BlogPost?> GetPostAsync(int id)
    {
        using var connection = new SqliteConnection(ConnectionString);
        await connection.OpenAsync();

        using var cmd = connection.CreateCommand();
        cmd.CommandText = @"
                SELECT p.Id, p.Slug, p.Title, p.Content, p.Summary, p.PostDate, p.Draft
                FROM Posts p
                WHERE p.Id = @Id
            ";
        cmd.Parameters.AddWithValue("@Id", id);

        using var reader = await cmd.ExecuteReaderAsync();
        if (await reader.ReadAsync())
        {
            var post = ReadBlogPost(reader);
            post.Categories = await GetCategoriesForPostAsync(connection, post.Id);
            return post;
        }

        // If no row has that Id, the method returns null.
        return null;
    }

    public async Task<IReadOnlyList<string>> GetCategoriesAsync()
    {
        var categories = new List<string>();

        using var connection = new SqliteConnection(ConnectionString);
        await connection.OpenAsync();

        using var cmd = connection.CreateCommand();
        cmd.CommandText = "SELECT Name FROM Categories ORDER BY Name";

        using var reader = await cmd.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            categories.Add(reader.GetString(0));
        }

        return categories;
    }

    /// <summary>
    /// Column positions must match the SELECT lists in QueryPostsAsync and GetPostAsync. A NULL in
    /// Draft, or any value other than 1, reads as false.
    /// </summary>
    private BlogPost ReadBlogPost(SqliteDataReader reader)
    {
        // Columns: Id, Slug, Title, Content, Summary, PostDate, Draft
        return new BlogPost
        {
            Id = reader.GetInt32(0),
            Slug = reader.IsDBNull(1) ? null : reader.GetString(1),
            Title = reader.GetString(2),
            Content = reader.IsDBNull(3) ? null : reader.GetString(3),
            Summary = reader.IsDBNull(4) ? null : reader.GetString(4),
            PostDate = reader.GetDateTime(5),
            Draft = !reader.IsDBNull(6) && reader.GetInt32(6) == 1,
            Categories = Enumerable.Empty<string>()
        };
    }

    /// <summary>
    /// Uses the caller's open connection, so it opens no connection of its own. Names come back in
    /// the order SQLite returns them, since the query has no ORDER BY.
    /// </summary>
    private async Task<IEnumerable<string>> GetCategoriesForPostAsync(SqliteConnection connection, int postId)
    {
        var categories = new List<string>();

        using var cmd = connection.CreateCommand();
        cmd.CommandText = @"
            SELECT c.Name
            FROM Categories c
            INNER JOIN PostCategories pc ON c.Id = pc.CategoryId
            WHERE pc.PostId = @PostId;
        ";
        cmd.Parameters.AddWithValue("@PostId", postId);

        using var reader = await cmd.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            categories.Add(reader.GetString(0));
        }

        return categories;
    }
}
