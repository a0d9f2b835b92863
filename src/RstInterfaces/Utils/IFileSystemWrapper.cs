/*
 * Whole-file text existence check, read and write, behind a replaceable interface.
 */
namespace RstInterfaces.Utils
{
    public interface IFileSystemWrapper
    {
        bool Exists(string path);

        string ReadAllText(string path);

        void WriteAllText(string path, string contents);
    }
}
