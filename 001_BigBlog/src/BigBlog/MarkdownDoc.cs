/*
 * Parses a Markdown post. It splits off YAML front matter and deserializes it into the shared
 * property dictionary. It takes the date from the filename and then from the properties, and fills
 * the slug from the slug property, the title or the filename, in that order. Finally Markdig
 * renders the body to HTML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Markdig;
using YamlDotNet.Serialization;

namespace BigBlog
{
    /// <summary>
    /// Parses markdown documents with optional YAML front matter.
    /// Front matter is expected to be YAML formatted and enclosed between triple dashes (---).
    /// Also extracts dates from filenames with YYYY-MM-DD prefix.
    /// </summary>
    public class MarkdownDoc : BlogPostDoc
    {
        /// <summary>
        /// Parses markdown content that may contain YAML front matter.
        /// </summary>
        /// <param name="content">The raw markdown content to parse</param>
        public override void Parse(string content, string fileName = null)
        {
            // For "---\ntitle: A\n---\nBody", RemoveEmptyEntries drops the empty piece before the
            // opening dashes, so split[0] is the front matter. Later "---" in the body also split,
            // and those pieces are rejoined below.
            var split = content.Split(new[] { "---" }, StringSplitOptions.RemoveEmptyEntries);

            // Check for front matter property
            if (split.Length > 1 && content.TrimStart().StartsWith("---"))
            {
                _frontMatter = split[0].Trim();
                var deserializer = new DeserializerBuilder().Build();
                _properties = deserializer.Deserialize<Dictionary<string, object>>(_frontMatter);
                _content = string.Join("---", split.Skip(1)).Trim();
            }
            else
            {
                _frontMatter = string.Empty;
                _content = content;
            }

            ExtractDateFromFileName(fileName);
            ProcessCommonProperties();

            // Fall back to a filename-based slug if we have a filename
            if (!string.IsNullOrEmpty(fileName) && string.IsNullOrEmpty(_slug))
            {
                // For example, "my post.md" with no slug or title property yields "my_post".
                _slug = SanitizeSlug(System.IO.Path.GetFileNameWithoutExtension(fileName));
            }

            // Convert markdown to HTML for future use
            _html = Markdig.Markdown.ToHtml(_content);
        }
    }
}
