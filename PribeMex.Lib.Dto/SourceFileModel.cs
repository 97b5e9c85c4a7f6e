/*
 * Describes a source file within a database and a project, with flags for its role, registration,
 * naming problems and last sync time.
 */
using System;

namespace PribeMex.Lib.Dto
{
    public class SourceFileModel : BaseModel
    {
        /// <summary>
        /// BuiltDataSet copies this value into RvtExtractLogModel.FileId.
        /// </summary>
        public int Id { get; set; }

        public int DatabaseId { get; set; }

        public int ProjectId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Defaults to "rvt" with no leading dot.
        /// </summary>
        public string FileExt { get; set; } = "rvt";

        public bool IsRoomDefining { get; set; }

        public bool RecommendSkipSyncing { get; set; }

        public bool IsControlFile { get; set; }

        public bool Registered { get; set; }

        public string Discipline { get; set; }

        public string LastAlias { get; set; }

        public string LinkedDocName { get; set; }

        public bool FileNameUnavailable { get; set; }

        public string FileNameUnavailableMessage { get; set; }

        /// <summary>
        /// Null until a sync time is recorded. It keeps the offset, unlike the UTC DateTime fields
        /// of the extraction log.
        /// </summary>
        public DateTimeOffset? DateLastSynced { get; set; }

    }
}
