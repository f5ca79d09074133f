// Example: another program reads a blog made by the bigblog tool through the BigBlog library.
// Usage: dotnet run --project 002_BigBlog/example -- BLOG [CATEGORY] [YEAR] [SLUG]
using BigBlog;
using Microsoft.Extensions.DependencyInjection;

if (args.Length == 0)
{
    Console.WriteLine("Usage: BLOG [CATEGORY] [YEAR] [SLUG]");
    return 1;
}

using var services = new ServiceCollection().AddBigBlog(args[0]).BuildServiceProvider();
var blog = services.GetRequiredService<IBigBlogReader>();

Console.WriteLine($"Categories: {string.Join(", ", await blog.GetCategoriesAsync())}");
foreach (var post in await blog.GetAllPostsAsync())
    Console.WriteLine($"{post.Id} {post.PostDate:yyyy-MM-dd} {post.Slug} \"{post.Title}\" [{string.Join(", ", post.Categories)}]");

if (args.Length > 1)
    Console.WriteLine($"In {args[1]}: {string.Join(", ", (await blog.GetCategoryPostsAsync(args[1])).Select(p => p.Slug))}");

if (args.Length > 3)
    Console.WriteLine($"{args[2]}/{args[3]}: {string.Join(", ", (await blog.FindDatedPostsAsync(int.Parse(args[2]), args[3])).Select(p => p.Title))}");

return 0;
