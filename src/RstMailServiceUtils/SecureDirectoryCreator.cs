/*
 * Makes sure the directory that will hold a file is restricted to the built-in Administrators
 * group and LocalSystem. Each gets full control, inherited by subfolders and files. A new
 * directory is created with that ACL. An existing one has its ACL rebuilt: inherited and explicit
 * rules are dropped and the same two rules are added. Exceptions are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using NLog;

namespace RstMailServiceUtils
{
    public class SecureDirectoryCreator : ISecureDirectoryCreator
    {
        private ILogger _logger;
        private static readonly WellKnownSidType[] SidTypes = { WellKnownSidType.BuiltinAdministratorsSid, WellKnownSidType.LocalSystemSid };

        public SecureDirectoryCreator(ILogger logger)
        {
            _logger = logger;
        }

        public void CreateSecureDirectory(string filePath)
        {
            try
            {
                // For a path such as C:\ProgramData\Intel\RST\RstMailConfig.json, this gives
                // C:\ProgramData\Intel\RST.
                var directoryPath = Path.GetDirectoryName(filePath);
                if (!Directory.Exists(directoryPath))
                {
                    var dirSecurity = CreateAdminDirectorySecurity();
                    Directory.CreateDirectory(directoryPath, dirSecurity);
                }
                else
                {
                    SetAccessRulesForDirectory(directoryPath);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Creating secure directory failed");
            }
        }

        private DirectorySecurity CreateAdminDirectorySecurity()
        {
            var dirSecurity = new DirectorySecurity();
            foreach (var accessRule in CreateAdminAccessRulesForDirectory())
            {
                dirSecurity.AddAccessRule(accessRule);
            }

            return dirSecurity;
        }

        /// <summary>
        /// Shared by the new-directory and existing-directory branches, so both end with the same
        /// two rules.
        /// </summary>
        private IEnumerable<FileSystemAccessRule> CreateAdminAccessRulesForDirectory()
        {
            var accessRules = new List<FileSystemAccessRule>();
            foreach (var sidType in SidTypes)
            {
                // These two well-known SID types need no domain SID, so null is passed.
                var sid = new SecurityIdentifier(sidType, null);
                accessRules.Add(
                    new FileSystemAccessRule(
                        sid.Translate(typeof(SecurityIdentifier)),
                        FileSystemRights.FullControl,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                        PropagationFlags.None,
                        AccessControlType.Allow));
            }

            return accessRules;
        }

        private void SetAccessRulesForDirectory(string dirPath)
        {
            var directoryInfo = new DirectoryInfo(dirPath);
            var accessControlList = directoryInfo.GetAccessControl();
            // Rules are read with NTAccount identities so that each identity can be passed to
            // PurgeAccessRules below.
            var accessRules = accessControlList.GetAccessRules(
                includeExplicit: true,
                includeInherited: true,
                typeof(NTAccount));

            // Clear that directory from any access rules.
            accessControlList.SetAccessRuleProtection(true, false);
            // The rules were captured before protection was set, so this removes every explicit
            // rule for each identity that had one. The protection call already discarded the
            // inherited rules.
            foreach (FileSystemAccessRule accessRule in accessRules)
            {
                accessControlList.PurgeAccessRules(accessRule.IdentityReference);
            }

            // Apply secured security to this directory:
            foreach (var accessRule in CreateAdminAccessRulesForDirectory())
            {
                accessControlList.AddAccessRule(accessRule);
            }

            // Nothing changes on disk until this write, so an exception before it leaves the old
            // ACL in place.
            directoryInfo.SetAccessControl(accessControlList);
        }
    }
}
