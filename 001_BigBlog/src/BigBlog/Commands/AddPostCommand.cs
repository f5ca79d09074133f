/*
 * Registers an "add" command that scans a directory for Markdown and Word files, turns each into a
 * BlogPost and writes it through a SqliteBigBlogWriter. The handler set in the constructor binds
 * the parsed argument and options into ExecuteAsync. ExecuteAsync checks the blog path, fills in
 * default include and exclude patterns, sorts the matches by name and sends each file to
 * OpenMarkdown or OpenWordDocument by its extension. Each parsed document then goes through the
 * Format helpers, which prefer the document's own metadata and fall back to values derived from
 * the file name or content. A file that fails to open is reported and skipped.
 */
using System.CommandLine;
using System.Globalization;
using System.Text.RegularExpressions;
using BigBlog.Sqlite;

namespace BigBlog.Commands;

public class AddPostCommand : BigBlogCommand
{
    public AddPostCommand() : base("add", "Add new post")
    {
        var pathArgument = AddBlogPathArgument();
        var dirOption = AddDirectoryOption();
        var excludeOption = AddExcludeOption();
        var includeOption = AddIncludeOption();
        var categoryOption = AddCategoryOption();

        var verboseOption = AddVerboseOption();

        // The null-forgiving operators only silence warnings; ExecuteAsync and FormatCategories
        // still handle null for every value except verbose.
        this.SetHandler((path, dir, exclude, include, categories, verbose) =>
        {
            return ExecuteAsync(path!, dir!, exclude!, include!, categories!, verbose);
        },
            pathArgument, dirOption, excludeOption, includeOption, categoryOption, verboseOption);
    }

    /// <summary>
    /// Returns early with a specific ExitCodes value when the path check fails or no files match;
    /// otherwise it returns Success after the loop, even if some files were skipped.
    /// </summary>
    protected async Task<int> ExecuteAsync(string? path, string? dir, string[]? exclude, string[]? include, string[]? categories, bool verbose)
    {
        if (!CheckPathArgument(path))
        {
            WriteLine(Messages.BlogNotFound);
            return ExitCodes.BlogNotFound;
        }

        var blog = new SqliteBigBlogWriter(path!);
        if (blog == null)
        {
            WriteLine(Messages.CannotOpenBlog, path!);
            return ExitCodes.OpenBlogError;
        }

        // With no directory option, the search runs from the process's current working directory.
        var directory = dir ?? Environment.CurrentDirectory;

        VerboseWriteLine(verbose, $"Using path \"{directory}\" to find files.");

        if (include == null || include.Length == 0)
        {
            include = new[] { "**/*.md" };
            VerboseWriteLine(verbose, $"Including default pattern (*.md) for markdown files.");
        }

        if (exclude == null || exclude.Length == 0)
        {
            exclude = new[] { ".git" };
            VerboseWriteLine(verbose, $"Excluding Git directory when finding files.");
        }

        var files = FindFiles(directory, exclude!, include!);
        if (verbose)
        {
            var incString = String.Join(", ", include);
            var excString = String.Join(", ", exclude);
            VerboseWriteLine(verbose,
                $"Found {files.Length} files. (Include=\"{incString}\", Exclude=\"{excString}\")");
        }
        // Sorting by file name rather than full path fixes the order posts are added in;
        // date-prefixed names are therefore added chronologically.
        var orderedFiles = files.OrderBy(f => f.Name).ToArray();

        if (orderedFiles.Length == 0)
        {
            WriteLine(Messages.NoFilesFound, directory);
            return ExitCodes.NoFilesFound;
        }

        foreach (var file in orderedFiles)
        {
            // Lowercasing first lets ".MD" or ".Markdown" match the same branch.
            var extension = file.Extension.ToLower();
            if (extension == ".md" || extension == ".markdown")
            {
                var doc = OpenMarkdown(file.FullName);
                if (doc != null)
                {
                    var content = doc.Content;
                    var htmlContent = doc.Html;

                    var title = FormatTitle( file.Name, doc.Title );
                    var publish = FormatPublish( file.Name, doc.DatePublished );
                    // DateTime.MinValue is the marker FormatPublish returns when neither the file
                    // name nor the document supplies a date.
                    if (publish == DateTime.MinValue)
                    {
                        WriteLine($"Warning: No valid publish date found for file {file.Name}. Using current date.");
                        publish = DateTime.Now;
                    }
                    var summary = FormatSummary(doc.Content, doc.Summary);

                    var slug = FormatSlug( title, doc.Slug );
                    // The command-line categories are applied to every post in the run.
                    var postCategories = FormatCategories( categories );

                    var post = new BlogPost
                    {
                        Title = title,
                        Slug = slug,
                        Summary = summary,
                        Content = htmlContent,
                        PostDate = publish,
                        Draft = doc.IsDraft,
                        Categories = postCategories
                    };

                    VerboseWriteLine(verbose,
                        $"Adding post \"{title}\" (Length: {content.Length}, Slug: {slug}, Categories: {String.Join(", ", postCategories)})");
                    await blog.AddPostAsync(post);
                }
            }
            else if( extension == ".docx" )
            {
                var doc = OpenWordDocument( file.FullName );
                if (doc != null)
                {
                    var content = doc.Content;
                    var htmlContent = doc.Html;

                    var title = FormatTitle( file.Name, doc.Title );
                    var publish = FormatPublish( file.Name, doc.DatePublished );
                    if (publish == DateTime.MinValue)
                    {
                        WriteLine($"Warning: No valid publish date found for file {file.Name}. Using current date.");
                        publish = DateTime.Now;
                    }
                    var summary = FormatSummary(doc.Content, doc.Summary);

                    var slug = FormatSlug( title, doc.Slug );
                    var postCategories = FormatCategories( categories );

                    var post = new BlogPost
                    {
                        Title = title,
                        Slug = slug,
                        Summary = summary,
                        Content = htmlContent,
                        PostDate = publish,
                        Draft = doc.IsDraft,
                        Categories = postCategories
                    };

                    VerboseWriteLine(verbose,
                        $"Adding Word post \"{title}\" (Length: {content.Length}, Slug: {slug}, Categories: {String.Join(", ", postCategories)})");
                    await blog.AddPostAsync(post);
                }
            }
            else
            {
                VerboseWriteLine(verbose, $"Skipping {file.FullName} (not a markdown or Word document file)");
            }
        }

        return ExitCodes.Success;
    }

    /// <summary>
    /// Returns a deferred sequence, so trimming and filtering rerun each time it is enumerated; ["
    /// news ", " "] yields just "news".
    /// </summary>
    protected IEnumerable<string> FormatCategories(string[]? categories)
    {
        if (categories == null || categories.Length == 0)
        {
            return Enumerable.Empty<string>();
        }
        var postCategories = categories.Select(c => c.Trim())
                                .Where(c => !string.IsNullOrWhiteSpace(c));
        return postCategories;
    }

    /// <summary>
    /// An explicit slug wins unchanged; otherwise the title is lowercased, stripped of anything but
    /// word characters, whitespace and hyphens, then trimmed, and each space becomes a hyphen.
    /// "Hello, World!" gives "hello-world", while a double space gives a double hyphen.
    /// </summary>
    protected string FormatSlug( string title, string slugText )
    {
        if (!string.IsNullOrWhiteSpace(slugText))
        {
            return slugText;
        }
        var normalized = title.ToLowerInvariant();
        var replaced = Regex.Replace(normalized, @"[^\w\s-]", string.Empty);
        return replaced.Trim().Replace(' ', '-');
    }

    /// <summary>
    /// Without an explicit summary, the text is split after '.', '!' or '?' followed by whitespace,
    /// and the first three non-blank pieces are rejoined, so "One. Two! Three? Four." gives "One.
    /// Two! Three?".
    /// </summary>
    protected string FormatSummary(string content, string summaryText)
    {
        if (!string.IsNullOrWhiteSpace(summaryText))
        {
            return summaryText;
        }

        if (string.IsNullOrWhiteSpace(content))
        {
            return string.Empty;
        }

        var sentences = Regex.Split(content, @"(?<=[\.!\?])\s+")
                             .Where(s => !string.IsNullOrWhiteSpace(s))
                             .Take(3);
        return string.Join(" ", sentences).Trim();
    }
    /// <summary>
    /// The key may list alternatives separated by '|', tried in order; the first one holding a
    /// string value is returned, and non-string values are passed over.
    /// </summary>
    protected string GetFrontMatter(Dictionary<string,object> frontMatter, string key, string defaultValue = "")
    {
        foreach( var k in key.Split( '|', StringSplitOptions.RemoveEmptyEntries ) )
        {
            if( frontMatter.TryGetValue(k.Trim(), out var value) && value is string strValue)
            {
                return strValue;
            }
        }
        return defaultValue;
    }
    /// <summary>
    /// IsNullOrEmpty keeps a whitespace-only title. The fallback turns "my_first-post.md" into "my
    /// first post".
    /// </summary>
    protected string FormatTitle( string fileName, string titleText )
    {
        if (!string.IsNullOrEmpty(titleText))
        {
            return titleText;
        }

        return Path.GetFileNameWithoutExtension(fileName).Replace("-", " ").Replace("_", " ");
    }
    /// <summary>
    /// A date prefix in the file name takes precedence over the document's DatePublished. The regex
    /// needs four, two and two digits at the very start, with '-' or '_' separators, which may be
    /// mixed. Underscores become hyphens so one exact format covers both. An impossible date such
    /// as month 13 fails TryParseExact and falls through to the metadata.
    /// </summary>
    public DateTime FormatPublish(string fileName, DateTime? datePublished)
    {
        Regex reFile = new Regex(@"^(\d{4})[-_](\d{2})[-_](\d{2})");
        var m = reFile.Match(fileName);
        if (m.Success)
        {
            var dateString = m.Value.Replace('_', '-');
            if (DateTime.TryParseExact(dateString, "yyyy-MM-dd", null, DateTimeStyles.None, out var dt))
            {
                return dt;
            }
        }
        return datePublished ?? DateTime.MinValue;
    }

    /// <summary>
    /// Any exception from reading or parsing is reported with Messages.CannotOpenFile and turned
    /// into null, which the caller treats as a file to skip.
    /// </summary>
    protected MarkdownDoc? OpenMarkdown(string path)
    {
        try
        {
            var text = File.ReadAllText(path);
            var doc = new MarkdownDoc();
            doc.Parse(text, path);
            return doc;
        }
        catch (Exception ex)
        {
            WriteLine( Messages.CannotOpenFile, path, ex.Message);
        }
        return null;
    }

    /// <summary>
    /// WordDoc.Parse receives the path as both arguments, so the file is read inside WordDoc rather
    /// than here.
    /// </summary>
    protected WordDoc? OpenWordDocument(string path)
    {
        try
        {
            var doc = new WordDoc();
            doc.Parse(path, path);
            return doc;
        }
        catch (Exception ex)
        {
            WriteLine(Messages.CannotOpenFile, path, ex.Message);
        }
        return null;
    }
}
