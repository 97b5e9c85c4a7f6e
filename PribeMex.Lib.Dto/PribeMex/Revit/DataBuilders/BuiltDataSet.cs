/*
 * Bundles extracted models, an extraction log, an endpoint string and a source file record, and
 * links the log to that file when constructed.
 */
using System.Collections.Generic;
using PribeMex.Lib.Dto;

namespace PribeMex.Revit.DataBuilders
{
    public class BuiltDataSet
    {
        public List<BaseModel> Models { get; }
        public RvtExtractLogModel ExtractLogModel { get; }

        public string EndPoint { get; }
        
        public SourceFileModel SourceFileModel { get; }

        public BuiltDataSet(
            List<BaseModel> models, 
            RvtExtractLogModel extractLogModel, 
            string endPoint,
            SourceFileModel sourceFileModel)
        {
            Models = models;
            ExtractLogModel = extractLogModel;
            EndPoint = endPoint;
            // Writes the source file's Id into the passed-in log object itself, so the caller's
            // log changes too; a null log or source file throws here.
            ExtractLogModel.FileId = sourceFileModel.Id;
            SourceFileModel = sourceFileModel;
        }
    }
}
