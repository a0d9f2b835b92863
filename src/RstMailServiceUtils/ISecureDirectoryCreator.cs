/*
 * Contract for preparing a restricted directory for a file path.
 */
namespace RstMailServiceUtils
{
    public interface ISecureDirectoryCreator
    {
        void CreateSecureDirectory(string filePath);
    }
}
