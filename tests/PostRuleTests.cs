/*
 * Tests how Markdown and Word sources become post fields: slug derivation, the draft flag, the
 * published date, and how AddPostCommand.FormatPublish chooses between a file-name date and a
 * document date. A Word file is built on disk to check core and custom properties, along with the
 * exceptions for missing and non-Word files.
 */
using BigBlog;
using BigBlog.Commands;
using DocumentFormat.OpenXml.CustomProperties;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.VariantTypes;
using DocumentFormat.OpenXml.Wordprocessing;

/// <summary>The title, slug, date and draft rules that the add command rests on.</summary>
public class PostRuleTests : TempFolder
{
    /// <summary>
    /// The default name carries a date prefix and a space, which the slug and date fallbacks read.
    /// </summary>
    private static MarkdownDoc Markdown(string text, string fileName = "posts/2024-05-06-some post.md")
    {
        var doc = new MarkdownDoc();
        doc.Parse(text, fileName);
        return doc;
    }

    [Fact]
    public void MarkdownDoc_SlugComesFromSlugThenTitleThenFileName()
    {
        // The slug is lower-cased, a run of spaces becomes one underscore, "!" is dropped and "-"
        // kept: "My  Slug-1!" gives "my_slug-1".
        Assert.Equal("my_slug-1", Markdown("---\nslug: My  Slug-1!\ntitle: T\n---\nBody").Slug);
        Assert.Equal("hello_world-2", Markdown("---\ntitle: Hello World-2!\n---\nBody").Slug);
        // Without front matter the slug comes from the file name minus folder and extension, with
        // the space turned into an underscore.
        Assert.Equal("2024-05-06-some_post", Markdown("Body only").Slug);
    }

    [Fact]
    public void MarkdownDoc_ReadsDraftAndDateProperties()
    {
        // The key is matched without regard to case and the value "TRUE" counts, while "yes" does
        // not.
        Assert.True(Markdown("---\nDraft: TRUE\n---\nBody").IsDraft);
        Assert.False(Markdown("---\ndraft: yes\n---\nBody").IsDraft);
        Assert.Equal(new DateTime(2023, 2, 1), Markdown("---\ndate: 2023-02-01\n---\nBody").DatePublished);
        // An unparseable date gives DateTime.MinValue and does not fall back to the 2024-05-06 in
        // the default file name.
        Assert.Equal(DateTime.MinValue, Markdown("---\ndate: someday\n---\nBody").DatePublished);
        // With no date key, the date prefix of the file name is used.
        Assert.Equal(new DateTime(2024, 5, 6), Markdown("---\ntitle: T\n---\nBody", "2024-05-06-post.md").DatePublished);
    }

    [Fact]
    public void FormatPublish_TakesTheFileNameDateThenTheDocumentDate()
    {
        var add = new AddPostCommand();
        var documentDate = new DateTime(2023, 2, 1);

        // Underscores work as separators, and a valid file-name date wins over the document date.
        Assert.Equal(new DateTime(2024, 1, 15), add.FormatPublish("2024_01_15_hello.md", documentDate));
        Assert.Equal(documentDate, add.FormatPublish("hello.md", documentDate));
        // Month 13 makes the file-name date invalid, so the document date is used.
        Assert.Equal(documentDate, add.FormatPublish("2024-13-45-hello.md", documentDate));
        // MinValue passes straight through when neither source has a date.
        Assert.Equal(DateTime.MinValue, add.FormatPublish("hello.md", DateTime.MinValue));
    }

    [Fact]
    public void WordDoc_ReadsCreatedDateAndCustomDraftAndRefusesBadFiles()
    {
        // The file name holds 2020-01-01, but the test expects the package Created date, so for
        // Word the core property wins.
        var path = Path.Combine(Dir, "2020-01-01-post.docx");
        using (var word = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
        {
            word.AddMainDocumentPart().Document = new Document(new Body(new Paragraph(new Run(new Text("Text")))));
            word.PackageProperties.Created = new DateTime(2022, 7, 8);
            var custom = word.AddCustomFilePropertiesPart();
            // Draft is stored as a boolean custom property under the format id used for
            // user-defined document properties.
            custom.Properties = new Properties(new CustomDocumentProperty(new VTBool("true"))
                { FormatId = "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}", PropertyId = 2, Name = "Draft" });
        }
        var doc = new WordDoc();

        doc.Parse(path, path);

        Assert.True(doc.IsDraft);
        Assert.Equal(new DateTime(2022, 7, 8), doc.DatePublished);
        Assert.Equal("2020-01-01-post", doc.Slug);
        // A missing file raises FileNotFoundException and a plain-text file named .docx raises
        // InvalidOperationException.
        Assert.Throws<FileNotFoundException>(() => new WordDoc().Parse(Path.Combine(Dir, "missing.docx")));
        Assert.Throws<InvalidOperationException>(() => new WordDoc().Parse(Write("bad.docx", "not a Word file")));
    }
}
