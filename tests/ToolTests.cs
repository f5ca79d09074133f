/*
 * Drives the bigblog command-line tool in-process through Program.Run, checking exit codes, stored
 * posts and written output. AddTwoPosts builds a blog with two Markdown posts, and the tests for
 * init, add, list and show build on it, covering both success and failure paths. Stored posts are
 * read back through SqliteBigBlogReader rather than the tool. MakeWordFile, Row and ListItem
 * together build a Word fixture with a heading, bold text, a hyperlink, a table and a two-level
 * list, used to check the HTML produced on import.
 */
using System.Text.Json;
using BigBlog;
using BigBlog.Sqlite;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

/// <summary>The bigblog commands, run through Program.Run as the tool runs them.</summary>
public class ToolTests : TempFolder
{
    /// <summary>
    /// The return value is the process exit code; 0 means success.
    /// </summary>
    private static Task<int> Run(params string[] args) => new Program().Run(args);

    private Task<IReadOnlyList<BlogPost>> Posts() => new SqliteBigBlogReader(BlogPath).GetAllPostsAsync();

    /// <summary>
    /// The first file has full front matter. The second has only a date and a long body, which
    /// leaves its title and summary to be derived. The returned out.txt path is not created here.
    /// </summary>
    private async Task<string> AddTwoPosts()
    {
        Assert.Equal(0, await Run("init", BlogPath));
        Write("posts/2024-01-15-hello.md",
            "---\ntitle: Hello [World]\nsummary: First post\nslug: my-first-post\ndraft: true\n---\n# Hi\n\nBody text.\n");
        Write("posts/plain-post.md", "---\ndate: 2024-03-02\n---\n" + string.Concat(Enumerable.Repeat("Long body text. ", 20)));
        // Each repeated -c adds a category to every imported post.
        Assert.Equal(0, await Run("add", BlogPath, "-d", Path.Combine(Dir, "posts"), "-c", "news", "-c", "tech"));
        return Path.Combine(Dir, "out.txt");
    }

    [Fact]
    public async Task Init_CreatesTablesAndCategories_KeepsOrRecreatesExistingBlog()
    {
        Assert.Equal(0, await Run("init", BlogPath, "-c", "news", "-c", "tech"));
        var writer = new SqliteBigBlogWriter(BlogPath);
        Assert.Equal(new[] { "news", "tech" }, await writer.GetCategoriesAsync());
        await writer.AddPostAsync(new BlogPost { Title = "Kept", PostDate = DateTime.Today });

        // Without -f, init leaves an existing blog and its posts in place.
        Assert.Equal(0, await Run("init", BlogPath));
        Assert.Single(await Posts());

        // Each tool run is a process of its own: drop the pooled connections to the old file as its end would.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        // With -f, init recreates the blog, removing both posts and categories.
        Assert.Equal(0, await Run("init", BlogPath, "-f"));
        Assert.Empty(await Posts());
        // The writer made before the re-init still reads the recreated file.
        Assert.Empty(await writer.GetCategoriesAsync());
    }

    [Fact]
    public async Task Add_StoresMarkdownPostsWithFrontMatterFileDateAndCategories()
    {
        await AddTwoPosts();

        var posts = await Posts();
        Assert.Equal(2, posts.Count);
        var hello = posts[0];
        // A front-matter slug with hyphens is kept as given, and the brackets in the title
        // survive.
        Assert.Equal(("Hello [World]", "my-first-post", "First post", true), (hello.Title, hello.Slug, hello.Summary, hello.Draft));
        // The date comes from the 2024-01-15 file-name prefix.
        Assert.Equal(new DateTime(2024, 1, 15), hello.PostDate);
        // The Markdown body is stored as HTML.
        Assert.Contains("<h1>Hi</h1>", hello.Content);
        Assert.Equal(new[] { "news", "tech" }, hello.Categories);
        var plain = posts[1];
        // With no title, "plain-post" becomes the title "plain post" while the slug keeps the
        // hyphen, and draft defaults to false.
        Assert.Equal(("plain post", "plain-post", false), (plain.Title, plain.Slug, plain.Draft));
        Assert.Equal(new DateTime(2024, 3, 2), plain.PostDate);
        // With no summary key, the summary is taken from the start of the body.
        Assert.StartsWith("Long body text. Long body text. Long body text.", plain.Summary);
    }

    [Fact]
    public async Task Add_ImportsWordFiles()
    {
        Assert.Equal(0, await Run("init", BlogPath));
        MakeWordFile("docs/report.docx", "Quarterly Report", "The numbers");
        MakeWordFile("docs/untitled_report.docx", null, null);

        // The -i glob makes the add command pick up .docx files.
        Assert.Equal(0, await Run("add", BlogPath, "-d", Path.Combine(Dir, "docs"), "-i", "**/*.docx"));

        var posts = await Posts();
        Assert.Equal(2, posts.Count);
        // Title and summary come from the package Title and Subject, and the slug is the
        // lower-cased title with an underscore.
        Assert.Equal(("Quarterly Report", "quarterly_report", "The numbers"), (posts[0].Title, posts[0].Slug, posts[0].Summary));
        Assert.Contains("<h1>Big news</h1>", posts[0].Content);
        Assert.Contains("<strong>Bold words</strong> and plain text.", posts[0].Content);
        Assert.Contains("Linked words", posts[0].Content);
        Assert.Contains("<th>Name</th>", posts[0].Content);
        Assert.Contains("<td>Apple</td>", posts[0].Content);
        // Level 0 numbering is bullet format and becomes a ul, while level 1 is decimal and
        // becomes an ol.
        Assert.Contains("<ul>\n<li>Apple</li>", posts[0].Content);
        Assert.Contains("<ol>\n<li>Step</li>", posts[0].Content);
        // A null Title falls back to the file name, with the underscore turned into a space.
        Assert.Equal(("untitled report", "untitled_report"), (posts[1].Title, posts[1].Slug));
    }

    [Fact]
    public async Task Add_RefusesAnEmptyBlogAndAFolderWithoutFiles()
    {
        Assert.Equal(0, await Run("init", BlogPath));
        Write("empty/notes.txt", "not a post");

        // An empty blog path gives BlogNotFound.
        Assert.Equal(ExitCodes.BlogNotFound, await Run("add", ""));
        // A folder with only a .txt file gives NoFilesFound, and nothing is stored.
        Assert.Equal(ExitCodes.NoFilesFound, await Run("add", BlogPath, "-d", Path.Combine(Dir, "empty")));
        Assert.Empty(await Posts());
    }

    [Fact]
    public async Task List_WritesTableAndJsonFilesAndPages()
    {
        var output = await AddTwoPosts();

        Assert.Equal(0, await Run("list", BlogPath, "-o", output));
        var table = File.ReadAllText(output);
        Assert.Contains("Hello [World]", table);
        Assert.Contains("plain post", table);
        // out.txt already exists from the previous run and there is no -f, so the run fails; the
        // next run adds -f and succeeds.
        Assert.Equal(-1, await Run("list", BlogPath, "-o", output, "--json"));

        // Page 2 of size 1 holds only the second post.
        Assert.Equal(0, await Run("list", BlogPath, "-o", output, "--json", "-p", "2", "-s", "1", "-f"));
        var page = JsonDocument.Parse(File.ReadAllText(output)).RootElement;
        Assert.Equal("plain post", Assert.Single(page.EnumerateArray()).GetProperty("Title").GetString());

        // Without -o the list goes to the console.
        Assert.Equal(0, await Run("list", BlogPath));
        Assert.Equal(-1, await Run("list", Path.Combine(Dir, "missing.db")));
    }

    [Fact]
    public async Task Show_WritesOnePostAsTableFileAndJson()
    {
        var output = await AddTwoPosts();

        // The table form writes tab-separated field and value pairs.
        Assert.Equal(0, await Run("show", BlogPath, "1", "-o", output));
        Assert.Contains("Title\tHello [World]", File.ReadAllText(output));
        Assert.Equal(0, await Run("show", BlogPath, "1"));

        // The console is swapped out so the JSON on stdout can be parsed, and restored in finally
        // so a failed assertion cannot leave later tests writing to the capture.
        var stdout = Console.Out;
        var captured = new StringWriter();
        Console.SetOut(captured);
        try
        {
            Assert.Equal(0, await Run("show", BlogPath, "2", "--json"));
        }
        finally
        {
            Console.SetOut(stdout);
        }
        var post = JsonDocument.Parse(captured.ToString()).RootElement;
        Assert.Equal("plain-post", post.GetProperty("Slug").GetString());
        Assert.Contains("Long body text. Long body text.", post.GetProperty("Content").GetString());

        // An unknown id gives -1.
        Assert.Equal(-1, await Run("show", BlogPath, "999"));
    }

    private void MakeWordFile(string relativePath, string? title, string? subject)
    {
        var path = Path.Combine(Dir, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        using var doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document);
        var main = doc.AddMainDocumentPart();
        main.Document = new Document(new Body(
            new Paragraph(new ParagraphProperties(new ParagraphStyleId { Val = "Heading1" }), new Run(new Text("Big news"))),
            new Paragraph(new Run(new RunProperties(new Bold()), new Text("Bold words ") { Space = SpaceProcessingModeValues.Preserve }),
                new Run(new Text("and plain text."))),
            new Paragraph(new Hyperlink(new Run(new Text("Linked words"))) { Anchor = "top" }),
            new Table(Row("Name", "Size"), Row("Apple", "3")),
            ListItem("Apple", 0), ListItem("Step", 1)));
        // Level 0 of the list is bulleted and level 1 numbered.
        main.AddNewPart<NumberingDefinitionsPart>().Numbering = new Numbering(
            new AbstractNum(new Level(new NumberingFormat { Val = NumberFormatValues.Bullet }) { LevelIndex = 0 },
                new Level(new NumberingFormat { Val = NumberFormatValues.Decimal }) { LevelIndex = 1 }) { AbstractNumberId = 1 },
            new NumberingInstance(new AbstractNumId { Val = 1 }) { NumberID = 1 });
        // A null title and subject leave the import to fall back on the file name.
        doc.PackageProperties.Title = title;
        doc.PackageProperties.Subject = subject;
    }

    private static TableRow Row(params string[] cells) =>
        new(cells.Select(c => new TableCell(new Paragraph(new Run(new Text(c))))));

    /// <summary>
    /// NumberingId 1 points to the numbering instance defined in MakeWordFile, and the level picks
    /// its bullet or decimal format.
    /// </summary>
    private static Paragraph ListItem(string text, int level) =>
        new(new ParagraphProperties(new ParagraphStyleId { Val = "ListParagraph" },
            new NumberingProperties(new NumberingLevelReference { Val = level }, new NumberingId { Val = 1 })), new Run(new Text(text)));
}
