/*
 * Turns a list of database role names into one boolean flag per recognized role. Each name is
 * trimmed and lower-cased before matching, so " CyvavikImporter " and "cyvavikimporter" both set
 * IsCyvavikImporter. Unknown names are ignored and repeated names are harmless. Flags only go from
 * false to true, so an empty list leaves them all false.
 */
using System;
using System.Collections.Generic;

namespace BrideBex.ConnectionManagement
{
    /// <summary>
    /// The suite's rights on one database, from the names of the database roles its login holds.
    /// Each flag is set by the role of the same name without "Is" (IsCyvavikResearcher by "CyvavikResearcher").
    /// </summary>
    public class CyvavikRoleGrouper
    {
        /// <summary>
        /// The setters are private, so the flags are fixed once the constructor returns; new role
        /// memberships need a new grouper.
        /// </summary>
        public bool IsAdministrator { get; private set; }
        public bool IsAssistantApp { get; private set; }
        public bool IsCaseValidator { get; private set; }
        public bool IsCyvavikContentDownloader { get; private set; }
        public bool IsCyvavikExporter { get; private set; }
        public bool IsCyvavikExporterRestricted { get; private set; }
        public bool IsCyvavikImporter { get; private set; }
        public bool IsCyvavikResearcher { get; private set; }
        public bool IsCyvavikVariableMapper { get; private set; }
        public bool IsMRNBatcher { get; private set; }
        public bool IsPhiScrubber { get; private set; }

        public CyvavikRoleGrouper(IEnumerable<string> roleNames)
        {
            foreach (string roleName in roleNames)
            {
                // ToLowerInvariant makes the match independent of the current culture; a null
                // entry in the list throws here.
                switch (roleName.Trim().ToLowerInvariant())
                {
                    case "administrator": IsAdministrator = true; break;
                    case "assistantapp": IsAssistantApp = true; break;
                    case "casevalidator": IsCaseValidator = true; break;
                    case "cyvavikcontentdownloader": IsCyvavikContentDownloader = true; break;
                    case "cyvavikexporter": IsCyvavikExporter = true; break;
                    // This is a whole-name match: this role does not set IsCyvavikExporter, nor
                    // does CyvavikExporter set this flag.
                    case "cyvavikexporterrestricted": IsCyvavikExporterRestricted = true; break;
                    case "cyvavikimporter": IsCyvavikImporter = true; break;
                    case "cyvavikresearcher": IsCyvavikResearcher = true; break;
                    case "cyvavikvariablemapper": IsCyvavikVariableMapper = true; break;
                    case "mrnbatcher": IsMRNBatcher = true; break;
                    case "phiscrubber": IsPhiScrubber = true; break;
                }
            }
        }
    }
}
