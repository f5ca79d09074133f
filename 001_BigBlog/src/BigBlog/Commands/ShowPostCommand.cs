/*
 * Shows a single post from a blog file, looked up by numeric id. It checks that the file exists
 * and that the post is found, then applies the same overwrite guard as listing. The output is
 * either the whole post serialized as indented JSON, or a Field/Value view of id, title and
 * content. That view is written as tab-separated text when --output is given, or drawn as a
 * rounded Spectre table on the console.
 */
using System.CommandLine;
using System.Text;
using System.Text.Json;
using Spectre.Console;

namespace BigBlog.Commands;

public class ShowPostCommand : BigBlogCommand {
    public ShowPostCommand() : base("show", "Show post in blog") {
        var path = AddBlogPathArgument();
        var post = AddPostIdArgument();
        var json = AddJsonOption();
        var output = AddOutputOption();
        var force = AddForceOption();
        var verbose = AddVerboseOption();

        // Symbols are bound to the lambda's parameters by position, so both lists must keep the
        // same order.
        this.SetHandler((path, post, json, output, force, verbose) => {
                return Execute(path, post, json, output, force, verbose);
            }, path, post, json, output, force, verbose
        );
    }

    protected virtual async Task<int> Execute(string path, int id, bool json, string output, bool force,
        bool verbose) {
        // Open blog
        if (!Path.Exists(path)) {
            WriteLine("File does not exist");
            return ExitCodes.BlogNotFound;
        }

        var reader = OpenBlogReader(path);
        if (reader == null) {
            WriteLine($"Error opening blog {path}");
            return -1;
        }

        // A null result means the blog has no post with this id; the run then ends with -1 before
        // any output is touched.
        var blogPost = await reader.GetPostAsync(id);
        if (blogPost == null) {
            WriteLine($"Post with ID {id} not found");
            return -1;
        }

        if (!string.IsNullOrEmpty(output)) {
            VerboseWriteLine(verbose, $"Checking output file: {output}");
            // This refusal comes before serialization, so an existing file is kept unless --force
            // is set.
            if (File.Exists(output) && !force) {
                WriteLine($"Error: Output file '{output}' already exists. Use --force to overwrite.");
                return -1;
            }

            if (File.Exists(output) && force) {
                VerboseWriteLine(verbose, "Output file exists but will be overwritten (--force used)");
            }
        }

        // Output as json
        if (json) {
            var options = new JsonSerializerOptions { WriteIndented = true };
            // The whole post object is serialized, so the JSON holds all of its public properties,
            // while the table views show only id, title and content.
            var jsonString = JsonSerializer.Serialize(blogPost, options);

            if (!string.IsNullOrEmpty(output)) {
                VerboseWriteLine(verbose, $"Writing JSON to file: {output}");
                await File.WriteAllTextAsync(output, jsonString);
                WriteLine($"JSON output written to {output}");
            }
            else {
                VerboseWriteLine(verbose, "Displaying JSON output:");
                Console.WriteLine(jsonString);
            }

            // The early return keeps the table branches from also running after JSON output.
            return ExitCodes.Success;
        }

        if (!string.IsNullOrEmpty(output)) {
            VerboseWriteLine(verbose, "Preparing table output for file...");
            // Create the table content as string
            var tableBuilder = new StringBuilder();
            // The file form separates field and value with a tab. Content is written raw, so
            // multi-line content continues on the following lines.
            tableBuilder.AppendLine("Field\tValue");
            tableBuilder.AppendLine("-----\t-----");
            tableBuilder.AppendLine($"ID\t{blogPost.Id}");
            tableBuilder.AppendLine($"Title\t{blogPost.Title ?? ""}");
            tableBuilder.AppendLine($"Content\t{blogPost.Content ?? ""}");

            VerboseWriteLine(verbose, $"Writing table to file: {output}");
            await File.WriteAllTextAsync(output, tableBuilder.ToString());
            WriteLine($"Table output written to {output}");
        }
        else {
            VerboseWriteLine(verbose, "Preparing table output for console display...");
            // Output as a nice console table
            var table = new Table();
            table.Border(TableBorder.Rounded);
            table.AddColumn("Field");
            table.AddColumn("Value");
            table.AddRow("ID", blogPost.Id.ToString());
            // Title and content are escaped so Spectre does not read square brackets in them as
            // markup.
            table.AddRow("Title", Markup.Escape(blogPost.Title ?? string.Empty));
            table.AddRow("Content", Markup.Escape(blogPost.Content ?? string.Empty));

            AnsiConsole.Write(table);
        }

        return ExitCodes.Success;
    }
}
