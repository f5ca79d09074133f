using System.CommandLine;
using Microsoft.Extensions.FileSystemGlobbing;
using Microsoft.Extensions.FileSystemGlobbing.Abstractions;
using Spectre.Console;

namespace BigBlog.Commands;

public class BigBlogCommand : Command {
    public BigBlogCommand(string name, string description = null) : base(name, description) {
    }

    /// <summary>
    ///     Add a blog argument for blog path
    /// </summary>
    /// <returns></returns>
    public Argument<string> AddBlogPathArgument() {
        return AddArgument<string>("BLOG", "Path to blog file.");
    }

    /// <summary>
    ///     Pelican-style author option
    /// </summary>
    /// <returns></returns>
    public Option<string[]> AddAuthorOption() {
        return AddOption<string[]>("-a|--author", "Define blog author", "AUTHOR");
    }

    /// <summary>
    ///     Add a page option for pagination
    /// </summary>
    /// <returns></returns>
    public Option<int> AddPageOption() {
        var option = AddOption<int>("-p|--page", "Page number for pagination (1-based).", null);
        option.SetDefaultValue(1);
        return option;
    }

    /// <summary>
    ///     Add a page size option for pagination
    /// </summary>
    /// <returns></returns>
    public Option<int> AddPageSizeOption() {
        var option = AddOption<int>("-s|--size", "Number of posts per page (-1 for all).", null);
        option.SetDefaultValue(-1);
        return option;
    }

    /// <summary>
    ///     Add directory option for build command
    /// </summary>
    /// <returns></returns>
    public Option<string> AddDirectoryOption() {
        return AddOption<string>("-d|--directory", "Root directory of content.");
    }

    /// <summary>
    ///     Add patterns to exclude
    /// </summary>
    /// <returns></returns>
    public Option<string[]> AddExcludeOption() {
        return AddOption<string[]>("-e|--exclude", "Exclude files matching pattern", "PATTERN");
    }

    /// <summary>
    ///     Add force option, for operations which will overwrite files
    /// </summary>
    /// <returns></returns>
    public Option<bool> AddForceOption() {
        return AddOption<bool>("-f|--force", "Force operation");
    }

    /// <summary>
    ///     Add patterns to include
    /// </summary>
    /// <returns></returns>
    public Option<string[]> AddIncludeOption() {
        return AddOption<string[]>("-i|--include", "Include files matching pattern", "PATTERN");
    }

    public Option<bool> AddJsonOption() {
        return AddOption<bool>("--json", "Output in JSON format");
    }

    /// <summary>
    ///     Add a single category
    /// </summary>
    /// <returns></returns>
    public Option<string[]> AddCategoryOption() {
        return AddOption<string[]>("-c|--category", "Define categoires for posts", "CATEGORY");
    }

    /// <summary>
    ///     Add mustache template option
    /// </summary>
    public Option<string> AddMustacheOption() {
        return AddOption<string>("-m|--mustache", "Mustache template file", "FILE");
    }

    public Option<string> AddPostOption() {
        return AddOption<string>("-p|--post", "Post to display", "POST");
    }

    /// <summary>
    ///     Add Output option
    /// </summary>
    /// <returns></returns>
    public Option<string> AddOutputOption() {
        return AddOption<string>("-o|--output", "Output file", "FILE");
    }

    public Argument<int> AddPostIdArgument() {
        return AddArgument<int>("POST", "Post to display");
    }

    /// <summary>
    /// Add sort option for sorting results
    /// </summary>
    /// <returns></returns>
    public Option<string> AddSortOption() {
        return AddOption<string>("--sort", "Sort order (ASC, DESC)", "ORDER");
    }

    /// <summary>
    ///     Add verbose option to request additional output
    /// </summary>
    /// <returns></returns>
    public Option<bool> AddVerboseOption() {
        return AddOption<bool>("-v|--verbose", "Change amount of information displayed");
    }

    protected Argument<T> AddArgument<T>(string name, string description) {
        var arg = new Argument<T>(name.ToUpper(), description);
        AddArgument(arg);
        return arg;
    }

    protected Option<T> AddOption<T>(string pattern, string description, string argName = null) {
        var option = new Option<T>(pattern.Split('|', StringSplitOptions.RemoveEmptyEntries), description);

        option.ArgumentHelpName = argName == null ? option.Name.ToUpper() : argName.ToUpper();
        AddOption(option);
        return option;
    }

    protected bool CheckPathArgument(string pathArg) {
        return !IsNullOrEmptyOrWhitespace(pathArg);
    }

    protected bool IsNullOrEmptyOrWhitespace(string option) {
        return string.IsNullOrWhiteSpace(option)
               || string.IsNullOrEmpty(option);
    }

    protected bool IsValidPathArgument(string pathArg) {
        return !IsNullOrEmptyOrWhitespace(pathArg);
    }

    protected void VerboseWriteLine(bool verbose, string text) {
        if (verbose) AnsiConsole.Markup("[bold yellow]==> [/][grey]" + Markup.Escape(text) + "[/]\n");
    }

    protected void VerboseWriteLine(bool verbose, string text, params object[] args) {
        if (verbose) AnsiConsole.Markup("[bold yellow]==> [/][grey]" + text + "[/]\n", args);
    }

    protected void WriteLine(string text) {
        AnsiConsole.WriteLine(text);
    }

    protected void WriteLine(string text, params object[] args) {
        AnsiConsole.WriteLine(text, args);
    }

    public bool Confirm(string message) {
        Console.Write(message);
        var reply = Console.ReadLine();

        if (reply is "y" or "Y") return true;

        return false;
    }

    /// <summary>
    ///     Collect all files that match specified patterns
    /// </summary>
    /// <param name="dir"></param>
    /// <param name="exclude"></param>
    /// <param name="include"></param>
    /// <returns></returns>
    protected FileInfo[] FindFiles(string dir, string[] exclude, string[] include) {
        var dirInfo = new DirectoryInfo(dir);
        if (!dirInfo.Exists) {
            return [];
        }

        var matcher = new Matcher();
        foreach (var pattern in exclude) {
            matcher.AddExclude(pattern);
        }

        foreach (var pattern in include) {
            matcher.AddInclude(pattern);
        }

        return matcher.Execute(new DirectoryInfoWrapper(dirInfo))
            .Files
            .Select(file => {
                return new FileInfo(Path.Combine(dir, file.Path));
            })
            .ToArray();
    }

    /// <summary>
    ///     Create a read-only connection to a blog on disk
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    protected IBigBlogReader OpenBlogReader(string path) {
        return new Sqlite.SqliteBigBlogReader(path);
    }
}
