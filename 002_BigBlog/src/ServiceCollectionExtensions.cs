/*
 * Registers a SqliteBigBlogReader for the given database file as the singleton IBigBlogReader.
 * Only reading is registered; table creation is not done here.
 */
using BigBlog.Sqlite;
using Microsoft.Extensions.DependencyInjection;

namespace BigBlog;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddBigBlog(
        this IServiceCollection services,
        string dbFile)
    {
        if (string.IsNullOrEmpty(dbFile))
            throw new ArgumentNullException(nameof(dbFile), "Database file path cannot be null or empty.");

        // The instance is created once, here, and every resolution of IBigBlogReader shares it.
        IBigBlogReader reader = new SqliteBigBlogReader(dbFile);
        services.AddSingleton<IBigBlogReader>(reader);

        return services;
    }
}
