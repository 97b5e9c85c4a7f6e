/*
 * Lists the document's external references as "federatedLinks" records, each carrying the host
 * file name taken from Doc.PathName. Every external file reference, such as a Revit link, CAD link
 * or DWF markup, yields one record with its user-visible path, path type and reference type.
 * Resource references that are not also file references are then scanned, and only the point cloud
 * types among them produce a record.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Autodesk.Revit.DB;
using PribeMex.Lib.Dto;
using PribeMex.Revit.SharedProject.Models;


namespace PribeMex.Revit.DataBuilders
{
    internal class FederatedLinksBuilder : ElementBaseBuilder, IBuilder
    {
        internal FederatedLinksBuilder(Document doc, ProgressStateModel progressStateModel,
            CancellationToken cancellationToken) : base(doc, progressStateModel, cancellationToken)
        {
        }

        public Lib.Dto.BuiltDataSet
            BuildDataSet(RevitLinkInstance revitLinkInstance, SourceFileModel sourceFileModel, int dataDropId)
        {
            var rvtExtractLogModel = new RvtExtractLogModel(dataDropId)
            {
                RvtCollectorScope = "ExternalReferences",
                RvtElemFilter = "All References",
                LinkInstanceId = revitLinkInstance?.Id.IntegerValue
            };

            NotifyCollectionType("Federated Links");
            var models = new List<BaseModel>();

            // Holds element ids, and the Contains check below compares resource-reference ids
            // against this list. A reference reported by both utilities is therefore recorded
            // once, through the file-reference loop.
            var externalReferences = ExternalFileUtils.GetAllExternalFileReferences(Doc);
            var localDoc = Path.GetFileName(Doc.PathName);

            // get all revit exelements that are not in extref
            var exrefNotInExtFile = ExternalResourceUtils.GetAllExternalResourceReferences(Doc)
                .Where(x => !externalReferences.Contains(x))
                .Select(x => Doc.GetElement(x)).ToList();

            // add model for all files in extref
            foreach (var item in externalReferences)
            {
                // The element behind the reference supplies the display name, while the
                // ExternalFileReference supplies the path and type details.
                var extRefType = Doc.GetElement(item);
                var extFileRef = ExternalFileUtils.GetExternalFileReference(Doc, item);
                var linkedModelPath = extFileRef.GetPath();
                var federatedLink = new FederatedLinksModel
                {
                    HostRvtFileName = localDoc,
                    LinkRvtFilePath = ModelPathUtils.ConvertModelPathToUserVisiblePath(linkedModelPath),
                    ErefId = item.ToString(),
                    PathResolution = extFileRef.PathType.ToString(),
                    LinkType = extFileRef.ExternalFileReferenceType.ToString()
                };
                // For CAD links and DWF markups the element name is the linked file name, so it
                // goes in LinkFileName and OtherLinkName gets the "NameNotFound" placeholder. For
                // every other type the name goes in OtherLinkName and LinkFileName is empty.
                if (extFileRef.ExternalFileReferenceType == ExternalFileReferenceType.CADLink ||
                    extFileRef.ExternalFileReferenceType == ExternalFileReferenceType.DWFMarkup)
                {
                    federatedLink.LinkFileName = extRefType.Name;
                    federatedLink.OtherLinkName = "NameNotFound";
                }
                else
                {
                    federatedLink.LinkFileName = string.Empty;
                    federatedLink.OtherLinkName = extRefType.Name;
                }

                models.Add(federatedLink);
            }

            // get point clouds from exrefnotinextfile
            foreach (var item in exrefNotInExtFile)
            {
                // Resource references of other kinds are skipped, and point cloud records leave
                // ErefId, PathResolution and LinkFileName unset.
                if (item is PointCloudType pct)
                {
                    var linkedModelPath = pct.GetPath();
                    var federatedLink = new FederatedLinksModel
                    {
                        HostRvtFileName = localDoc,
                        LinkRvtFilePath = ModelPathUtils.ConvertModelPathToUserVisiblePath(linkedModelPath),
                        LinkType = "PointCloudType",
                        OtherLinkName = pct.Name
                    };
                    models.Add(federatedLink);
                }
            }

            return new Lib.Dto.BuiltDataSet(models, rvtExtractLogModel,
                "federatedLinks", sourceFileModel);
        }
    }
}
