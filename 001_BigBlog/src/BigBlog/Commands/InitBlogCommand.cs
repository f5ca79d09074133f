/*
 * Creates a blog file at the given path, or rebuilds it when --force is given, by creating its
 * tables and then adding any categories passed with -c. An existing file without --force is left
 * alone. Errors from table creation or category insertion end the run with Failure.
 */
using System.CommandLine;

namespace BigBlog.Commands;

public class InitBlogCommand : BigBlogCommand {
    public InitBlogCommand() : base("init", "Initialize blog") {
        var path = AddBlogPathArgument();
        var force = AddForceOption();
        var category = AddCategoryOption();
        var verbose = AddVerboseOption();

        this.SetHandler((path, category, force, verbose) => {
                return ExecuteAsync(path, category, force, verbose);
            }, path, category, force, verbose
        );
    }

    public override string Description =>
        "Initializes a new blog or reinitializes an existing one.";

    protected async Task<int> ExecuteAsync(
        string path,
        string[] categories,
        bool force,
        bool verbose
    ) {
        // Without --force, an existing path is only reported, and the run still returns Success.
        if (Path.Exists(path)) {
            if (!force) {
                WriteLine(@"Blog already exists. Use --force to reinitialize.");
                return ExitCodes.Success;
            }

            WriteLine(@"Reinitializing blog...");
            // The old file is removed before the writer is created, so the tables are built from
            // nothing.
            File.Delete(path);
        }
        else {
            WriteLine(@"Initializing new blog...");
        }

        try {
            var repository = new Sqlite.SqliteBigBlogWriter(path);
            await repository.CreateTablesAsync();

            // With no -c options the array is empty, and no categories are written.
            if (categories.Length > 0) {
                VerboseWriteLine(verbose, $"Adding categories: {string.Join(", ", categories)}");
                await repository.AddCategoriesAsync(categories);
            }
        }
        catch (Exception e) {
            WriteLine($"Failed to initialize the blog: {e.Message}");
            return ExitCodes.Failure;
        }

        return ExitCodes.Success;
    }
}
