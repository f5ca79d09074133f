/// <summary>
/// Holds the message texts for the command-line tool, and the placeholders in some of them are
/// filled by string formatting.
/// </summary>
public static class Messages
{
    public static string BlogNotFound = "The `add` command argument `<BLOG>` is required and cannot be empty.";
    public static string CannotOpenBlog = "Cannot open blog at path: {0}";
    public static string CannotOpenFile = "Cannot open file at path: {0} ({1})";
    public static string NoFilesFound = "No markdown files found in directory: {0}. Use `--include` to specify file patterns or `--exclude` to ignore directories.";
}
