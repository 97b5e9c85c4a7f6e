/*
 * Bundles a batch of extracted models with the log entry for that extraction, an endpoint string
 * and the source file the models came from. The constructor also finishes filling in the log from
 * those inputs.
 */
using System;
using System.Collections.Generic;

namespace PribeMex.Lib.Dto
{
    public class BuiltDataSet
    {
        public List<BaseModel> Models { get; }
        public RvtExtractLogModel ExtractLogModel { get; }
        public string EndPoint { get; }
        public SourceFileModel SourceFileModel { get; }

        /// <summary>
        /// Fills in the log from the other arguments: FileId from the source file, the element
        /// count from the list and the completion time as the current UTC time. The caller's log
        /// object is changed in place, since only its reference is stored. A null models or
        /// sourceFileModel throws NullReferenceException.
        /// </summary>
        public BuiltDataSet(List<BaseModel> models, RvtExtractLogModel extractLogModel, 
            string endPoint, SourceFileModel sourceFileModel)
        {
            Models = models;
            ExtractLogModel = extractLogModel;
            EndPoint = endPoint;
            ExtractLogModel.FileId = sourceFileModel.Id;
            SourceFileModel = sourceFileModel;
            ExtractLogModel.RvtElementCount = models.Count;
            ExtractLogModel.DateCompleted = DateTime.UtcNow;
        }
    }
}
