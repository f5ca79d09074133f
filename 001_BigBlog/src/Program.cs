/*
 * Builds the bigblog root command and registers the add, init, list and show subcommands.
 * System.CommandLine then parses the arguments, runs the chosen handler and returns its integer
 * result as the process exit code.
 */
using System.CommandLine;
using BigBlog.Commands;
using Microsoft.Extensions.Logging;

class Program
{
    static async Task<int> Main(string[] args)
    {
        var program = new Program();
        return await program.Run(args);
    }

    public async Task<int> Run(string[] args)
    {
        var rootCommand = new RootCommand("")
        {
            Name = "bigblog",
            Description = "Manage BigBlog content files."
        };

        var loggerFactory = LoggerFactory.Create(builder =>
        {
            builder.AddConsole();
            builder.SetMinimumLevel(LogLevel.Information);
        });

        rootCommand.Add(new AddPostCommand());
        rootCommand.Add(new InitBlogCommand());
        rootCommand.Add(new ListPostsCommand());
        rootCommand.Add(new ShowPostCommand());

        // The value returned here becomes the exit code through Main.
        return await rootCommand.InvokeAsync(args);
    }
}
