// Stand-in for the host's config and cache services, with the classes the host registers for them.
using System.Text.Json;

namespace NormeLor.Service.Plugin.Config
{
    public interface IConfigServerice
    {
        T ReadConfig<T>(string path);
    }

    /// <summary>
    /// Reads a JSON file, the path taken relative to the application's base directory.
    /// </summary>
    public class ConfigServerice : IConfigServerice
    {
        public T ReadConfig<T>(string path)
        {
            return JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, path)), JsonSerializerOptions.Web);
        }
    }
}

namespace NormeLor.Service.Plugin.Caches
{
    public interface IRedisCachesService
    {
    }

    public class RedisCachesService : IRedisCachesService
    {
    }
}
