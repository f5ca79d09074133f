/*
 * Reads a .docx file with the Open XML SDK, copies its package and custom properties into the
 * shared property dictionary, and walks the body to build Markdown text that Markdig renders to
 * HTML. Parse takes a file path instead of text. ProcessElement sends paragraphs and tables to
 * their converters and recurses into other containers. Paragraphs become headings, list items or
 * plain text, and each run adds text wrapped in bold or italic markers. The shared steps then set
 * the date, draft flag and slug, with the file name as the last slug fallback.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Markdig;

namespace BigBlog
{
    /// <summary>
    /// Parses Word documents (.docx) and converts their content to markdown.
    /// Extracts document properties and text content.
    /// </summary>
    public class WordDoc : BlogPostDoc
    {
        /// <summary>
        /// Parses a Word document file and converts its content to markdown.
        /// </summary>
        /// <param name="filePath">The path to the Word document file</param>
        public override void Parse(string filePath, string fileName = null)
        {
            // The content argument is treated as a path. A missing file throws before the try
            // block, so the FileNotFoundException is not wrapped.
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException($"Word document not found: {filePath}");
            }

            var markdown = new StringBuilder();
            
            try
            {
                // The file is opened read-only, and the using block disposes the package before
                // the HTML is rendered.
                using (var wordDoc = WordprocessingDocument.Open(filePath, false))
                {
                    // The structure check's exception is wrapped by the catch below like any other
                    // failure.
                    if (wordDoc.MainDocumentPart?.Document?.Body == null)
                    {
                        throw new InvalidOperationException("Invalid Word document structure");
                    }

                    // Extract document properties
                    var body = wordDoc.MainDocumentPart.Document.Body;
                    // Properties are collected here but are applied only later, by
                    // ProcessCommonProperties.
                    ExtractCustomProperties(wordDoc);

                    // Convert content to markdown
                    ConvertBodyToMarkdown(body, markdown);
                }
            }
            catch (Exception ex)
            {
                // Every failure inside the try is rethrown as InvalidOperationException, with the
                // original kept as the inner exception.
                throw new InvalidOperationException($"Error reading Word document: {ex.Message}", ex);
            }

            // Clean up the markdown content
            _content = markdown.ToString().Trim();
            // The Trim removes the blank lines that paragraphs leave at the end.
            _html = Markdown.ToHtml(_content, new MarkdownPipelineBuilder().UsePipeTables().Build());

            // Set filename from filePath and handle date extraction
            if (!string.IsNullOrEmpty(fileName))
            {
                // An explicit fileName takes precedence over the path's file name when looking for
                // a leading date.
                ExtractDateFromFileName(fileName);
            }
            else if (!string.IsNullOrEmpty(filePath))
            {
                ExtractDateFromFileName(Path.GetFileName(filePath));
            }

            // Runs after the filename date, so the creation time, stored as the date property
            // whenever the package has one, overrides a date in the name.
            ProcessCommonProperties();

            // If no slug was found in properties, derive one from the file name
            if (string.IsNullOrEmpty(_slug))
            {
                // The name loses its folder and extension, so "posts/post.docx" becomes "post".
                var fileNameForSlug = Path.GetFileNameWithoutExtension(fileName ?? filePath);
                _slug = SanitizeSlug(fileNameForSlug);
            }
        }

        /// <summary>
        /// Extracts custom document properties from Word document.
        /// Maps Word document properties to our standard properties dictionary.
        /// </summary>
        /// <param name="wordDoc">The Word document to extract properties from</param>
        private void ExtractCustomProperties(WordprocessingDocument wordDoc)
        {
            // Title, Subject and Created map to the title, summary and date keys that
            // ProcessCommonProperties reads. The date is stored as yyyy-MM-dd text and parsed back
            // there.
            var properties = wordDoc.PackageProperties;
            
            // Map standard Word properties to our properties dictionary
            if (!string.IsNullOrEmpty(properties.Title))
            {
                _properties["title"] = properties.Title;
            }
            
            if (!string.IsNullOrEmpty(properties.Subject))
            {
                _properties["summary"] = properties.Subject;
            }

            if (properties.Created.HasValue)
            {
                _properties["date"] = properties.Created.Value.ToString("yyyy-MM-dd");
            }

            // Read custom properties, such as draft, if they exist
            try
            {
                // Any exception while reading custom properties is swallowed, and the package
                // properties already copied are kept.
                var customProperties = wordDoc.CustomFilePropertiesPart;
                if (customProperties?.Properties != null)
                {
                    // Custom names are lowercased, so "Draft" lands under "draft". Because they
                    // are read after the package properties, a custom title, summary or date
                    // replaces those values.
                    foreach (var prop in customProperties.Properties.OfType<DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty>())
                    {
                        if (prop.Name?.Value != null)
                        {
                            var value = GetCustomPropertyValue(prop);
                            if (value != null)
                            {
                                _properties[prop.Name.Value.ToLowerInvariant()] = value;
                            }
                        }
                    }
                }
            }
            catch
            {
                // Ignore errors processing custom properties
            }
        }

        /// <summary>
        /// Returns the first value found in the order string, bool, 32-bit int, file time. Any
        /// other value type returns null, and the property is then skipped.
        /// </summary>
        private object GetCustomPropertyValue(DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty prop)
        {
            if (prop.VTLPWSTR != null)
            {
                return prop.VTLPWSTR.Text;
            }
            if (prop.VTBool != null)
            {
                // Only the exact text "true" gives true, so "1" or "True" gives false.
                return prop.VTBool.Text == "true";
            }
            if (prop.VTInt32 != null)
            {
                // Text that int.Parse or DateTime.Parse cannot read throws, and the catch in
                // ExtractCustomProperties then skips this property and all later ones.
                return int.Parse(prop.VTInt32.Text ?? "0");
            }
            if (prop.VTFileTime != null)
            {
                return DateTime.Parse(prop.VTFileTime.Text ?? DateTime.MinValue.ToString());
            }
            return null;
        }

        /// <summary>
        /// Converts Word document body content to markdown format.
        /// </summary>
        /// <param name="body">The Word document body</param>
        /// <param name="markdown">The StringBuilder to append markdown content to</param>
        private void ConvertBodyToMarkdown(Body body, StringBuilder markdown)
        {
            // Only top-level body elements are visited here, and deeper content is reached through
            // ProcessElement's recursion.
            foreach (var element in body.Elements())
            {
                ProcessElement(element, markdown);
            }
        }

        /// <summary>
        /// Processes individual Word document elements and converts them to markdown.
        /// </summary>
        /// <param name="element">The element to process</param>
        /// <param name="markdown">The StringBuilder to append markdown content to</param>
        private void ProcessElement(OpenXmlElement element, StringBuilder markdown)
        {
            switch (element)
            {
                case Paragraph paragraph:
                    ProcessParagraph(paragraph, markdown);
                    break;

                case Table table:
                    ProcessTable(table, markdown);
                    break;

                // Recursively process child elements for other container elements
                default:
                    // Other elements are searched for nested paragraphs and tables, and elements
                    // with no children add nothing.
                    foreach (var childElement in element.Elements())
                    {
                        ProcessElement(childElement, markdown);
                    }
                    break;
            }
        }

        /// <summary>
        /// Processes a paragraph element and converts it to markdown.
        /// </summary>
        /// <param name="paragraph">The paragraph to process</param>
        /// <param name="markdown">The StringBuilder to append markdown content to</param>
        private void ProcessParagraph(Paragraph paragraph, StringBuilder markdown)
        {
            var text = new StringBuilder();
            // The style id is compared exactly as stored, case included.
            var style = paragraph.ParagraphProperties?.ParagraphStyleId?.Val?.Value;

            // Process runs within the paragraph
            foreach (var run in paragraph.Descendants<Run>().Where(r => r.Ancestors<Paragraph>().First() == paragraph))
            {
                // Runs inside hyperlinks and content controls are read too, but not those of
                // paragraphs nested deeper, such as in text boxes.
                var runText = GetRunText(run);
                text.Append(runText);
            }

            var paragraphText = text.ToString().Trim();
            // A paragraph whose text is empty or only whitespace adds just a blank line.
            if (string.IsNullOrEmpty(paragraphText))
            {
                markdown.AppendLine();
                return;
            }

            // Handle headings and special paragraphs
            switch (style)
            {
                // Each heading style is followed by a blank line so that the next block starts
                // separately in Markdown.
                case "Heading1":
                case "Title":
                    markdown.AppendLine($"# {paragraphText}");
                    markdown.AppendLine();
                    break;

                case "Heading2":
                    markdown.AppendLine($"## {paragraphText}");
                    markdown.AppendLine();
                    break;

                case "Heading3":
                    markdown.AppendLine($"### {paragraphText}");
                    markdown.AppendLine();
                    break;

                case "Heading4":
                    markdown.AppendLine($"#### {paragraphText}");
                    markdown.AppendLine();
                    break;

                case "Heading5":
                    markdown.AppendLine($"##### {paragraphText}");
                    markdown.AppendLine();
                    break;

                case "Heading6":
                    markdown.AppendLine($"###### {paragraphText}");
                    markdown.AppendLine();
                    break;

                case "ListParagraph":
                    // List items get no trailing blank line, so consecutive items form one
                    // Markdown list.
                    ProcessListItem(paragraph, markdown, paragraphText);
                    break;

                default:
                    // Check for explicit heading level from outline level
                    var outlineLevel = paragraph.ParagraphProperties?.OutlineLevel?.Val?.Value;
                    // Outline levels 0 to 5 become heading levels 1 to 6, so level 2 gives "###
                    // Text". Higher levels are written as plain paragraphs.
                    if (outlineLevel != null && outlineLevel < 6)
                    {
                        var headingLevel = outlineLevel.Value + 1;
                        var hashes = new string('#', headingLevel);
                        markdown.AppendLine($"{hashes} {paragraphText}");
                        markdown.AppendLine();
                    }
                    else
                    {
                        markdown.AppendLine(paragraphText);
                        markdown.AppendLine();
                    }
                    break;
            }
        }

        /// <summary>
        /// Processes list items and converts them to markdown list format.
        /// </summary>
        /// <param name="paragraph">The paragraph containing list item</param>
        /// <param name="markdown">The StringBuilder to append markdown content to</param>
        /// <param name="content">The paragraph content</param>
        private void ProcessListItem(Paragraph paragraph, StringBuilder markdown, string content)
        {
            // Check list type and numbering
            if (paragraph.ParagraphProperties?.NumberingProperties?.NumberingId?.Val?.Value != null)
            {
                // Every numbered item is written as "1. ", and Markdown rendering numbers the
                // items in sequence.
                var prefix = IsNumberedList(paragraph) ? "1. " : "- ";
                markdown.AppendLine($"{prefix}{content}");
            }
            else
            {
                // Default to bullet list if we can't determine the type
                markdown.AppendLine($"- {content}");
            }
        }

        /// <summary>
        /// Determines if a paragraph belongs to a numbered list by checking the number format of
        /// its numbering level.
        /// </summary>
        /// <param name="paragraph">The paragraph to check</param>
        /// <returns>True if the paragraph is part of a numbered list, false otherwise</returns>
        private bool IsNumberedList(Paragraph paragraph)
        {
            var numbering = paragraph.ParagraphProperties?.NumberingProperties;
            // Without a level reference, the item is written as a bullet.
            if (numbering?.NumberingLevelReference?.Val != null)
            {
                var level = numbering.NumberingLevelReference.Val.Value;
                // The level's format is found through the numbering instance and its abstract
                // definition, and any format other than a bullet is numbered.
                var definitions = paragraph.Ancestors<Document>().FirstOrDefault()?.MainDocumentPart?.NumberingDefinitionsPart?.Numbering;
                var abstractId = definitions?.Elements<NumberingInstance>()
                    .FirstOrDefault(n => n.NumberID?.Value == numbering.NumberingId?.Val?.Value)?.AbstractNumId?.Val?.Value;
                var format = definitions?.Elements<AbstractNum>().FirstOrDefault(a => a.AbstractNumberId?.Value == abstractId)?
                    .Elements<Level>().FirstOrDefault(l => l.LevelIndex?.Value == level)?.NumberingFormat?.Val?.Value;
                return format != null && format != NumberFormatValues.Bullet;
            }
            return false;
        }

        /// <summary>
        /// Extracts text from a run, preserving basic formatting.
        /// </summary>
        /// <param name="run">The run to extract text from</param>
        /// <returns>The text content with basic formatting markers</returns>
        private string GetRunText(Run run)
        {
            var text = new StringBuilder();
            
            foreach (var element in run.Elements())
            {
                switch (element)
                {
                    case Text t:
                        text.Append(t.Text);
                        break;
                    case Break:
                        // Breaks become spaces, so a run with several lines is joined into one
                        // Markdown line.
                        text.Append(" ");
                        break;
                    case TabChar:
                        text.Append("\t");
                        break;
                }
            }

            // Apply formatting if present
            var formatting = run.RunProperties;
            if (formatting != null)
            {
                var runText = text.ToString();
                var result = runText.Trim();
                // Bold wraps first and italic second, so a bold italic "x" becomes "**x**" and
                // then "***x***". The markers go inside the run's leading and trailing spaces,
                // since Markdown reads no emphasis beside a space.
                if (result.Length == 0)
                    return runText;
                if (formatting.Bold != null)
                    result = $"**{result}**";
                if (formatting.Italic != null)
                    result = $"*{result}*";
                return runText.Replace(runText.Trim(), result);
            }

            return text.ToString();
        }

        /// <summary>
        /// Processes a table element and converts it to markdown table format.
        /// </summary>
        /// <param name="table">The table to process</param>
        /// <param name="markdown">The StringBuilder to append markdown content to</param>
        private void ProcessTable(Table table, StringBuilder markdown)
        {
            // Each row becomes one pipe-delimited line, and rows whose cells are all empty are
            // skipped. The first row written is the header, followed by the delimiter row.
            var header = true;
            foreach (var row in table.Elements<TableRow>())
            {
                var cells = new List<string>();
                foreach (var cell in row.Elements<TableCell>())
                {
                    var cellText = new StringBuilder();
                    foreach (var cellPara in cell.Elements<Paragraph>())
                    {
                        foreach (var run in cellPara.Descendants<Run>().Where(r => r.Ancestors<Paragraph>().First() == cellPara))
                        {
                            cellText.Append(GetRunText(run));
                        }
                    }
                    // The paragraphs of a cell are joined without a separator, so "a" and "b" give
                    // "ab".
                    cells.Add(cellText.ToString().Trim());
                }

                if (cells.Any(c => !string.IsNullOrEmpty(c)))
                {
                    markdown.AppendLine($"| {string.Join(" | ", cells)} |");
                    if (header)
                        markdown.AppendLine($"|{string.Concat(Enumerable.Repeat(" --- |", cells.Count))}");
                    header = false;
                }
            }
            // A blank line after the table separates it from the next block.
            markdown.AppendLine();
        }
    }
}
