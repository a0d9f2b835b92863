/*
 * Contract for creating a restricted configuration file at a path.
 */
namespace RstMailServiceUtils
{
    public interface ISecureFileCreator
    {
        void CreateSecureConfig(string filePath);
    }
}
