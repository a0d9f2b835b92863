namespace RstInterfaces.Utils
{
    /// <summary>
    /// Gives the text of a resource key in the user's language or in English.
    /// </summary>
    public interface IResourceFetcher
    {
        string Fetch(ResourceKeys key);

        string FetchEnglish(ResourceKeys key);
    }
}
