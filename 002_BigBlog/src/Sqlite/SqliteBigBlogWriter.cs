/*
 * Creates the SQLite schema and inserts categories and posts; reads and the connection string come
 * from SqliteBigBlogReader. CreateTablesAsync has to run before any insert. It creates the three
 * tables if they are absent, then adds Draft to a Posts table that lacks it. AddPostAsync writes a
 * post, its categories and their links in one transaction.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace BigBlog.Sqlite
{
    public class SqliteBigBlogWriter : SqliteBigBlogReader, IBigBlogWriter
    {
        public SqliteBigBlogWriter(string dbPath) : base(dbPath) { }

        /// <summary>
        /// Can run on an existing database: IF NOT EXISTS leaves tables that are already there
        /// unchanged, and the migration adds only what is missing.
        /// </summary>
        public async Task CreateTablesAsync()
        {
            using var connection = new SqliteConnection(ConnectionString);
            await connection.OpenAsync();

            var createTablesCmd = connection.CreateCommand();
            // Content is NOT NULL here, which is why AddPostAsync stores an empty string in place
            // of a null Content. PostDate is stored as TEXT.
            createTablesCmd.CommandText = @"
                CREATE TABLE IF NOT EXISTS Posts (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    Slug TEXT NOT NULL,
                    Title TEXT NOT NULL,
                    Content TEXT NOT NULL,
                    Summary TEXT,
                    PostDate TEXT NOT NULL,
                    Draft INTEGER NOT NULL DEFAULT 0
                );
                CREATE TABLE IF NOT EXISTS Categories (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    Name TEXT NOT NULL UNIQUE
                );
                CREATE TABLE IF NOT EXISTS PostCategories (
                    PostId INTEGER NOT NULL,
                    CategoryId INTEGER NOT NULL,
                    PRIMARY KEY (PostId, CategoryId),
                    FOREIGN KEY (PostId) REFERENCES Posts(Id) ON DELETE CASCADE,
                    FOREIGN KEY (CategoryId) REFERENCES Categories(Id) ON DELETE CASCADE
                );
            ";

            await createTablesCmd.ExecuteNonQueryAsync();

            // IF NOT EXISTS above skips a Posts table that was created without Draft, so the
            // column is added here instead.
            await MigrateDraftColumnAsync(connection);
        }

        private async Task MigrateDraftColumnAsync(SqliteConnection connection)
        {
            using var pragmaCmd = connection.CreateCommand();
            // Each result row describes one column of Posts; field 1 holds the column name.
            pragmaCmd.CommandText = "PRAGMA table_info(Posts)";
            using var reader = await pragmaCmd.ExecuteReaderAsync();
            var hasDraftColumn = false;
            while (await reader.ReadAsync())
            {
                if (string.Equals(reader.GetString(1), "Draft", StringComparison.OrdinalIgnoreCase))
                {
                    hasDraftColumn = true;
                    break;
                }
            }

            reader.Close();
            if (!hasDraftColumn)
            {
                var addColumnCmd = connection.CreateCommand();
                // SQLite accepts NOT NULL on an added column because a non-null DEFAULT is given.
                // Existing rows get 0, which means not a draft.
                addColumnCmd.CommandText = "ALTER TABLE Posts ADD COLUMN Draft INTEGER NOT NULL DEFAULT 0";
                await addColumnCmd.ExecuteNonQueryAsync();
            }
        }

        public async Task AddCategoriesAsync(string[] categories)
        {
            // A null or empty array is rejected before any connection is opened.
            if (categories == null || categories.Length == 0)
                throw new ArgumentException("Categories must not be null or empty.", nameof(categories));

            using var connection = new SqliteConnection(ConnectionString);
            await connection.OpenAsync();

            // No transaction wraps this loop, so each name commits on its own and a failure leaves
            // the earlier names stored.
            foreach (var category in categories)
            {
                var insertCategoryCmd = connection.CreateCommand();
                // ON CONFLICT on the unique Name turns an existing name into a no-op, so repeated
                // names do not throw.
                insertCategoryCmd.CommandText = @"
                INSERT INTO Categories (Name) VALUES (@Name)
                ON CONFLICT(Name) DO NOTHING;
            ";
                insertCategoryCmd.Parameters.AddWithValue("@Name", category);

                await insertCategoryCmd.ExecuteNonQueryAsync();
            }
        }

        public async Task AddPostAsync(BlogPost post)
        {
            using var connection = new SqliteConnection(ConnectionString);
            await connection.OpenAsync();

            // Every insert below joins this transaction. If anything throws before CommitAsync,
            // disposing the transaction rolls the whole post back.
            using var transaction = connection.BeginTransaction();

            // Categories are inserted before the post, so the lookups after the post insert can
            // find each name's Id.
            if (post.Categories != null)
            {
                foreach (var category in post.Categories)
                {
                    var insertCategoryCmd = connection.CreateCommand();
                    insertCategoryCmd.Transaction = transaction;
                    insertCategoryCmd.CommandText = @"
                        INSERT INTO Categories (Name) VALUES (@Name)
                        ON CONFLICT(Name) DO NOTHING;
                    ";
                    insertCategoryCmd.Parameters.AddWithValue("@Name", category);
                    await insertCategoryCmd.ExecuteNonQueryAsync();
                }
            }

            var insertPostCmd = connection.CreateCommand();
            insertPostCmd.Transaction = transaction;
            // last_insert_rowid() returns the Id just given to the new post on this connection,
            // and ExecuteScalarAsync reads it back.
            insertPostCmd.CommandText = @"
                INSERT INTO Posts (Slug, Title, Content, Summary, PostDate, Draft)
                VALUES (@Slug, @Title, @Content, @Summary, @PostDate, @Draft);
                SELECT last_insert_rowid();
            ";
            // Nulls become empty strings to meet the NOT NULL columns. Summary is nullable in the
            // table but is also stored as an empty string.
            insertPostCmd.Parameters.AddWithValue("@Slug", post.Slug ?? string.Empty);
            insertPostCmd.Parameters.AddWithValue("@Title", post.Title);
            insertPostCmd.Parameters.AddWithValue("@Content", post.Content ?? string.Empty);
            insertPostCmd.Parameters.AddWithValue("@Summary", post.Summary ?? string.Empty);
            // Uses the same text format as the reader's date filters. Seconds are kept and
            // fractions of a second are dropped.
            insertPostCmd.Parameters.AddWithValue("@PostDate", post.PostDate.ToString("yyyy-MM-dd HH:mm:ss"));
            insertPostCmd.Parameters.AddWithValue("@Draft", post.Draft ? 1 : 0);

            var postIdObj = await insertPostCmd.ExecuteScalarAsync();
            if (postIdObj == null || postIdObj == DBNull.Value)
                throw new InvalidOperationException("Failed to insert post and retrieve its ID.");

            int postId = Convert.ToInt32(postIdObj);

            if (post.Categories != null)
            {
                foreach (var category in post.Categories)
                {
                    var getCategoryIdCmd = connection.CreateCommand();
                    getCategoryIdCmd.Transaction = transaction;
                    getCategoryIdCmd.CommandText = @"
                        SELECT Id FROM Categories WHERE Name = @Name;
                    ";
                    getCategoryIdCmd.Parameters.AddWithValue("@Name", category);
                    var categoryIdObj = await getCategoryIdCmd.ExecuteScalarAsync();
                    if (categoryIdObj == null)
                        throw new InvalidOperationException($"Category '{category}' does not exist.");

                    int categoryId = Convert.ToInt32(categoryIdObj);

                    var linkPostCategoryCmd = connection.CreateCommand();
                    linkPostCategoryCmd.Transaction = transaction;
                    // A category listed twice would produce the same link twice; ON CONFLICT on
                    // the composite key drops the second link instead of failing.
                    linkPostCategoryCmd.CommandText = @"
                        INSERT INTO PostCategories (PostId, CategoryId)
                        VALUES (@PostId, @CategoryId)
                        ON CONFLICT(PostId, CategoryId) DO NOTHING;
                    ";
                    linkPostCategoryCmd.Parameters.AddWithValue("@PostId", postId);
                    linkPostCategoryCmd.Parameters.AddWithValue("@CategoryId", categoryId);

                    await linkPostCategoryCmd.ExecuteNonQueryAsync();
                }
            }

            // Other connections see nothing from this post until this commit.
            await transaction.CommitAsync();
        }
    }
}
