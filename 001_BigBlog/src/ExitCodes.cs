/// <summary>
/// Exit codes for program run on the command line to indicate success, failure or specific error conditions that can be returned by the CLI tool.
/// </summary>
public static class ExitCodes
{
    public static int Success = 0;
    public static int Failure = 1;
    /// <summary>
    /// The negative values mark specific setup or input errors, while Success and Failure use the
    /// usual zero and one.
    /// </summary>
    public static int BlogNotFound = -1;
    public static int OpenBlogError = -2;
    public static int NoFilesFound = -3;
}
