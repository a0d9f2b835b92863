using RstInterfaces.Utils;
using System.Globalization;
using System.Resources;

namespace RstUtils
{
    /// <summary>
    /// Reads the texts of Resources.resx: Fetch in the current UI culture, FetchEnglish in the
    /// neutral resources, which are English.
    /// </summary>
    public class ResourceFetcher : IResourceFetcher
    {
        private static readonly ResourceManager _resourceManager = new ResourceManager("RstUtils.Resources", typeof(ResourceFetcher).Assembly);

        public string Fetch(ResourceKeys key)
        {
            return _resourceManager.GetString(key.ToString(), CultureInfo.CurrentUICulture);
        }

        public string FetchEnglish(ResourceKeys key)
        {
            return _resourceManager.GetString(key.ToString(), CultureInfo.InvariantCulture);
        }
    }
}
