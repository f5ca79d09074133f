/*
 * Holds the fields shared by every parsed blog post and the steps that derive them from a property
 * dictionary. A subclass's Parse fills _properties and _content, then calls
 * ExtractDateFromFileName before ProcessCommonProperties, so a date property overrides a filename
 * date. ProcessCommonProperties sets the title, summary and date, then runs the draft and slug
 * steps, so a slug taken from the title always sees the final title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace BigBlog
{
    /// <summary>
    /// Base class for documentation processing, providing common functionality
    /// for both markdown and Word document parsers.
    /// </summary>
    public abstract class BlogPostDoc
    {
        protected Dictionary<string, object> _properties = new Dictionary<string, object>();
        protected string _title = string.Empty;
        /// <summary>
        /// Starts as the time the object was built, but ExtractDateFromFileName sets MinValue when
        /// it is given no filename.
        /// </summary>
        protected DateTime _datePublished = DateTime.Now;
        protected string _slug = string.Empty;
        protected string _summary = string.Empty;
        protected string _content = string.Empty;
        protected string _html = string.Empty;
        protected string _frontMatter = string.Empty;
        protected bool _draft = false;

        public abstract void Parse(string content, string fileName = null);

        public string Content => _content;
        public string Html => _html;
        public string Title => _title;
        public DateTime DatePublished => _datePublished;
        public string Slug => _slug;
        public Dictionary<string, object> Properties => _properties;
        public string Summary => _summary;
        public string FrontMatter => _frontMatter;
        public bool IsDraft => _draft;

        /// <summary>
        /// Sanitizes a string to create a valid URL-friendly slug.
        /// Converts to lowercase, replaces whitespace with underscores,
        /// and removes non-word characters (except hyphens).
        /// </summary>
        /// <param name="input">The string to sanitize</param>
        /// <returns>A sanitized slug</returns>
        protected virtual string SanitizeSlug(string input)
        {
            // For example, "Hello  World-2!" becomes "Hello_World-2!" and stays the same after
            // underscores are collapsed. The next step drops "!" to give "Hello_World-2",
            // which is lowercased to "hello_world-2". Underscores are word characters, so they
            // survive the third step.
            string result = Regex.Replace(input, @"[\s]+", "_");
            result = Regex.Replace(result, @"[_]+", "_");
            result = Regex.Replace(result, @"[^\w-]+", "");
            return result.ToLowerInvariant();
        }

        /// <summary>
        /// Extracts and sets the date from a filename using the YYYY-MM-DD pattern
        /// at the beginning of the filename.
        /// </summary>
        /// <param name="fileName">The filename to extract the date from</param>
        protected virtual void ExtractDateFromFileName(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                // A date counts only at the very start of the name, as four digits, dash, two
                // digits, dash, two digits. If there is no match, the current date is left
                // unchanged.
                var dateMatch = Regex.Match(fileName, @"^(\d{4}-\d{2}-\d{2})");
                if (dateMatch.Success)
                {
                    // When parsing fails, TryParse still assigns its out argument, so the date
                    // becomes DateTime.MinValue.
                    DateTime.TryParse(dateMatch.Groups[1].Value, out _datePublished);
                }
            }
            else
            {
                // A null or empty filename replaces the default current time with MinValue.
                _datePublished = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Processes common properties that appear in both markdown and Word documents.
        /// Sets title, summary, and date from properties if they exist.
        /// </summary>
        protected virtual void ProcessCommonProperties()
        {
            if (_properties.ContainsKey("title"))
            {
                _title = _properties["title"].ToString();
            }

            if (_properties.ContainsKey("summary"))
            {
                _summary = _properties["summary"].ToString();
            }

            if (_properties.ContainsKey("date"))
            {
                // A date property that cannot be parsed sets MinValue, overwriting any date
                // already taken from the filename.
                DateTime.TryParse(_properties["date"].ToString(), out _datePublished);
            }

            ProcessDraftProperty();
            ProcessSlugProperty();
        }

        /// <summary>
        /// Processes the draft property from document properties.
        /// Handles various forms of draft values including different case variations and boolean values.
        /// </summary>
        protected virtual void ProcessDraftProperty()
        {
            // The lookup below ignores case, but only these three spellings pass this outer check,
            // so a key such as "dRaft" leaves _draft false.
            if (_properties.ContainsKey("draft") || 
                _properties.ContainsKey("Draft") || 
                _properties.ContainsKey("DRAFT"))
            {
                // Find the first key that matches
                var draft = _properties.Keys.FirstOrDefault(k => 
                    k.Equals("draft", StringComparison.OrdinalIgnoreCase));
                    
                if (draft != null)
                {
                    var value = _properties[draft];
                    // A bool is used as it is. Text is compared with "true" ignoring case, so
                    // "yes" or "1" gives false.
                    if (value is bool boolValue)
                    {
                        _draft = boolValue;
                    }
                    else if (value is string strValue)
                    {
                        _draft = string.Equals(strValue, "true", StringComparison.OrdinalIgnoreCase);
                    }
                    else
                    {
                        // Other types go through Convert.ToBoolean, where a nonzero number gives
                        // true and a type that cannot convert throws.
                        _draft = Convert.ToBoolean(value);
                    }
                }
            }
        }

        /// <summary>
        /// Processes the slug property from document properties.
        /// If no slug is provided, generates one from the title.
        /// </summary>
        protected virtual void ProcessSlugProperty()
        {
            // An explicit slug wins over the title. If both are missing, _slug stays empty so the
            // subclass can fall back to the filename.
            if (_properties.ContainsKey("slug"))
            {
                _slug = SanitizeSlug(_properties["slug"].ToString());
            }
            else if (!string.IsNullOrEmpty(_title))
            {
                _slug = SanitizeSlug(_title);
            }
        }
    }
}
