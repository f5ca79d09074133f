/*
 * Lists one page of posts from a blog file. It first checks that the file exists and opens a
 * reader, then normalizes the paging values into a BigBlogQuery. The result goes out in one of
 * three forms: indented JSON, a fixed-width text table written to --output, or a Spectre table on
 * the console. JSON also goes to the output file when one is given. An existing output file is
 * refused unless --force is set, and that check runs before any formatting.
 */
using System.CommandLine;
using System.Text;
using System.Text.Json;
using Spectre.Console;

namespace BigBlog.Commands;

public class ListPostsCommand : BigBlogCommand {
    public ListPostsCommand() : base("list", "List posts in blog") {
        var path = AddBlogPathArgument();
        var page = AddPageOption();
        var pageSize = AddPageSizeOption();
        var json = AddJsonOption();
        var output = AddOutputOption();
        var force = AddForceOption();
        var verbose = AddVerboseOption();

        // The lambda's parameters are bound by position to the symbols listed after it, so
        // reordering one list without the other swaps the values handed to ExecuteAsync.
        this.SetHandler((path, page, pageSize, json, output, force, verbose) => {
                return ExecuteAsync(path, page, pageSize, json, output, force, verbose);
            }, path, page, pageSize, json, output, force, verbose
        );
    }

    protected virtual async Task<int> ExecuteAsync(
        string path,
        int page,
        int pageSize,
        bool json,
        string output,
        bool force,
        bool verbose
    ) {
        VerboseWriteLine(verbose, $"Looking for blog at: {path}");
        if (!Path.Exists(path)) {
            Console.WriteLine("File does not exist");
            return ExitCodes.BlogNotFound;
        }

        VerboseWriteLine(verbose, "Blog file found! Opening blog reader...");
        var reader = OpenBlogReader(path);
        if (reader == null) {
            Console.WriteLine($"Error opening blog {path}");
            return -1;
        }

        VerboseWriteLine(verbose, "Blog reader initialized successfully!");

        // Adjust parameters for BigBlogQuery
        if (page <= 0) {
            // Pages are 1-based, so zero or a negative number falls back to the first page; for
            // example, -p 0 asks for page 1.
            page = 1;
            VerboseWriteLine(verbose, "Page number adjusted to 1 (first page)");
        }
        else {
            VerboseWriteLine(verbose, $"Requesting page {page}");
        }

        // -1 is the "all posts" value and is also the option's default. Any other value below 1,
        // such as 0 or -5, becomes -1, while positive sizes pass through unchanged.
        if (pageSize <= 0 && pageSize != -1) {
            pageSize = -1; // Get all
            VerboseWriteLine(verbose, "Page size adjusted to get all posts");
        }
        else if (pageSize == -1) {
            VerboseWriteLine(verbose, "Getting all posts (no page size limit)");
        }
        else {
            VerboseWriteLine(verbose, $"Page size set to {pageSize} posts");
        }

        var query = new BigBlogQuery(page, pageSize);

        VerboseWriteLine(verbose, "Searching for blog posts...");
        var posts = await reader.QueryPostsAsync(query);

        VerboseWriteLine(verbose, $"Found {posts.Count} post(s)");

        // An empty result returns -1 rather than Success, and nothing is written to the output
        // file.
        if (posts.Count == 0) {
            Console.WriteLine("No posts found");
            return -1;
        }

        if (!string.IsNullOrEmpty(output)) {
            VerboseWriteLine(verbose, $"Checking output file: {output}");
            // This refusal happens before any output is built, so a refused run leaves the
            // existing file untouched; with --force, WriteAllTextAsync replaces its contents.
            if (File.Exists(output) && !force) {
                Console.WriteLine(
                    $"Error: Output file '{output}' already exists. Use --force to overwrite.");
                return -1;
            }

            if (File.Exists(output) && force) {
                VerboseWriteLine(verbose, "Output file exists but will be overwritten (--force used)");
            }
        }

        if (json) {
            VerboseWriteLine(verbose, "Preparing JSON output...");
            // Posts are projected to anonymous objects so the JSON carries a fixed set of fields.
            // PostDate becomes a 24-hour "yyyy-MM-dd HH:mm:ss" string, and Categories is copied
            // into an array.
            var postData = posts.Select(post => new {
                Id = post.Id,
                Title = post.Title,
                Slug = post.Slug,
                Summary = post.Summary,
                Content = post.Content,
                PostDate = post.PostDate.ToString("yyyy-MM-dd HH:mm:ss"),
                Draft = post.Draft,
                Categories = post.Categories.ToArray()
            });

            var jsonOptions = new JsonSerializerOptions {
                WriteIndented = true
            };

            var jsonString = JsonSerializer.Serialize(postData, jsonOptions);

            if (!string.IsNullOrEmpty(output)) {
                VerboseWriteLine(verbose, $"Writing JSON to file: {output}");
                await File.WriteAllTextAsync(output, jsonString);
                Console.WriteLine($"JSON output written to {output}");
            }
            else {
                VerboseWriteLine(verbose, "Displaying JSON output:");
                Console.WriteLine(jsonString);
            }
        }
        else if (!string.IsNullOrEmpty(output)) {
            VerboseWriteLine(verbose, "Preparing table output for file...");
            VerboseWriteLine(verbose, "Calculating column widths for optimal formatting...");
            // Calculate column widths for better formatting
            var maxIdWidth = Math.Max(2, posts.Max(p => p.Id.ToString().Length));
            // Each column is as wide as its longest value, but never narrower than its header. The
            // minimums are Id 2, Title 5, Post Date 9 and Length 6. Dates are always 10
            // characters, so that column is 10 wide.
            var maxTitleWidth = Math.Max(5, posts.Max(p => p.Title?.Length ?? 0));
            var maxDateWidth = Math.Max(9, posts.Max(p => p.PostDate.ToString("yyyy-MM-dd").Length));
            // The Length column shows the character count of Content, with null counted as 0. Its
            // width is therefore the digit count of the largest such count.
            var maxLengthWidth = Math.Max(6, posts.Max(p => (p.Content?.Length ?? 0).ToString().Length));

            // Create the table content as string
            var tableBuilder = new StringBuilder();
            // The column widths plus three single-space separators. For example, widths 2, 20, 10
            // and 6 give 2+1+20+1+10+1+6 = 41.
            var tableWidth = maxIdWidth + 1 + maxTitleWidth + 1 + maxDateWidth + 1 + maxLengthWidth;

            VerboseWriteLine(verbose, $"Table will be {tableWidth} characters wide with {posts.Count} rows");

            // Header
            tableBuilder.AppendLine($"{"Id".PadRight(maxIdWidth)} {"Title".PadRight(maxTitleWidth)} {"Post Date".PadRight(maxDateWidth)} {"Length".PadRight(maxLengthWidth)}");
            // The dash rule under the header spans the full table width.
            tableBuilder.AppendLine(new string('-', tableWidth));

            // Data rows
            foreach (var post in posts) {
                var idStr = post.Id.ToString().PadRight(maxIdWidth);
                // Widths come from the maxima, so PadRight never meets a longer value and every
                // row lines up with the header.
                var titleStr = (post.Title ?? "").PadRight(maxTitleWidth);
                var dateStr = post.PostDate.ToString("yyyy-MM-dd").PadRight(maxDateWidth);
                var lengthStr = (post.Content?.Length ?? 0).ToString().PadRight(maxLengthWidth);

                tableBuilder.AppendLine($"{idStr} {titleStr} {dateStr} {lengthStr}");
            }

            VerboseWriteLine(verbose, $"Writing table to file: {output}");
            await File.WriteAllTextAsync(output, tableBuilder.ToString());
            Console.WriteLine($"Table output written to {output}");
        }
        else {
            VerboseWriteLine(verbose, "Preparing table output for console display...");
            var table = new Table();

            table.AddColumn("Id");
            table.AddColumn("Title");
            table.AddColumn("Post Date");
            table.AddColumn("Length");

            VerboseWriteLine(verbose, $"Adding {posts.Count} posts to table...");
            foreach (var post in posts) {
                // Titles are escaped because Spectre reads square brackets as markup tags. Id,
                // date and length hold no brackets, so they go in as they are.
                table.AddRow(
                    post.Id.ToString(),
                    Markup.Escape(post.Title ?? string.Empty),
                    post.PostDate.ToString("yyyy-MM-dd"),
                    (post.Content?.Length ?? 0).ToString()
                );
            }

            VerboseWriteLine(verbose, "Displaying table:");
            AnsiConsole.Write(table);
        }

        VerboseWriteLine(verbose, "List command completed successfully!");
        // All three output branches reach this point, so every successful listing returns Success.
        return ExitCodes.Success;
    }
}
