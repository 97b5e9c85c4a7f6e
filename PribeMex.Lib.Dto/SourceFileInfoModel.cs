/*
 * Holds file-level facts about a Revit model: size in megabytes, modified time, build text,
 * worksharing flags and the central location.
 */
using System;

namespace PribeMex.Lib.Dto
{
    public class SourceFileInfoModel : BaseModel
    {
        public decimal FileSizeMb { get; set; }

        public DateTime FileDateModified { get; set; }

        public string RevitBuildInfo { get; set; }

        public bool IsWorkShared { get; set; }

        public bool IsCentral { get; set; }

        public bool IsLocal { get; set; }

        /// <summary>
        /// This flag is set independently of IsWorkShared and IsCentral.
        /// </summary>
        public bool WorkSharedCentral { get; set; }

        public string CentralLocation { get; set; }
    }
}
