using Microsoft.Data.Sqlite;

/// <summary>A temporary folder for one test, with the blog file's path inside it.</summary>
public abstract class TempFolder : IDisposable
{
    protected readonly string Dir = Directory.CreateTempSubdirectory("bigblog-").FullName;

    protected string BlogPath => Path.Combine(Dir, "blog.db");

    protected string Write(string relativePath, string text)
    {
        var path = Path.Combine(Dir, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        return path;
    }

    public void Dispose()
    {
        SqliteConnection.ClearAllPools();
        Directory.Delete(Dir, true);
    }
}
