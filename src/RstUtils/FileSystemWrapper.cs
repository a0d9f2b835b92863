/*
 * Passes each call straight to System.IO.File, so its rules hold: ReadAllText throws on a missing
 * file, and WriteAllText creates or overwrites the whole file.
 */
using RstInterfaces.Utils;
using System.IO;

namespace RstUtils
{
    public class FileSystemWrapper : IFileSystemWrapper
    {
        public bool Exists(string path)
        {
            return File.Exists(path);
        }

        public string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }

        public void WriteAllText(string path, string contents)
        {
            File.WriteAllText(path, contents);
        }
    }
}
