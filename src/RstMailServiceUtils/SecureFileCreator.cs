/*
 * Creates or truncates a file so that it carries an ACL granting full control only to the built-in
 * Administrators group and LocalSystem. Any reparse point at that path is deleted first. Failures
 * are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using NLog;

namespace RstMailServiceUtils
{
    public class SecureFileCreator : ISecureFileCreator
    {
        private ILogger _logger;

        private static readonly WellKnownSidType[] SidTypes = { WellKnownSidType.BuiltinAdministratorsSid, WellKnownSidType.LocalSystemSid };

        public SecureFileCreator(ILogger logger)
        {
            _logger = logger;
        }

        public void CreateSecureConfig(string filePath)
        {
            try
            {
                // A symbolic link or junction at the path is deleted first, so the file is created
                // at the path itself and not through the link's target.
                DeleteIfSymlink(filePath);

                var fileSecurity = CreateAdminFileSecurity();
                // The stream is closed at once, because only the file and its ACL are needed here;
                // content is written separately.
                File.Create(filePath, 1024, FileOptions.None, fileSecurity).Close();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Creating secure file failed");
            }
        }

        private FileSecurity CreateAdminFileSecurity()
        {
            var fileSecurity = new FileSecurity();
            foreach (var accessRule in CreateAdminAccessRulesForFile())
            {
                fileSecurity.AddAccessRule(accessRule);
            }

            return fileSecurity;
        }

        private IEnumerable<FileSystemAccessRule> CreateAdminAccessRulesForFile()
        {
            var accessRules = new List<FileSystemAccessRule>();
            foreach (var sidType in SidTypes)
            {
                var sid = new SecurityIdentifier(sidType, null);
                // Unlike the directory rules, these carry no inheritance flags, since a file has
                // no children.
                accessRules.Add(
                    new FileSystemAccessRule(
                        sid.Translate(typeof(SecurityIdentifier)),
                        FileSystemRights.FullControl,
                        AccessControlType.Allow));
            }

            return accessRules;
        }

        private void DeleteIfSymlink(string filePath)
        {
            var fileInfo = new FileInfo(filePath);
            if (fileInfo.Exists && fileInfo.Attributes.HasFlag(FileAttributes.ReparsePoint))
            {
                File.Delete(filePath);
            }
        }
    }
}
