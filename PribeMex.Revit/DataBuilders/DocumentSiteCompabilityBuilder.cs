/*
 * Compares the host document's site location with that of each linked document and returns one row
 * per link as a "documentSiteCompatibilities" data set. SetLinkedDoc must be called before
 * BuildDataSet, because the build loop enumerates the list it stores.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Autodesk.Revit.DB;
using PribeMex.Lib.Dto;
using PribeMex.Revit.SharedProject.Models;

namespace PribeMex.Revit.DataBuilders;

internal class DocumentSiteCompabilityBuilder : ElementBaseBuilder, IBuilder
{
	private List<Document>? _linkedDocs;

	public DocumentSiteCompabilityBuilder(
		Document doc,
		ProgressStateModel progressStateModel,
		CancellationToken cancellationToken
	) : base(doc, progressStateModel, cancellationToken)
	{
	}

	public Lib.Dto.BuiltDataSet BuildDataSet(
		RevitLinkInstance? revitLinkInstance,
		SourceFileModel sourceFileModel,
		int dataDropId
	)
	{
		var harvestInfo = new RvtExtractLogModel(dataDropId)
		{
			RvtCollectorScope = "Document",
			RvtElemFilter = "SiteCompatibility",
			LinkInstanceId = revitLinkInstance?.Id.IntegerValue
		};
		NotifyCollectionType("Site Compatibility"); //set the progress message

		var result = new List<BaseModel>();
		// Each row pairs the host file name (A) with the linked file name (B), with
		// Path.GetFileName keeping only the file part of each path. Compatibility is asked of the
		// linked site against the host site.
		foreach (Document linkedDoc in _linkedDocs)
		{
			var siteCompatibility = new DocumentSiteCompabilityModel
			{
				RvtFileNameA = Path.GetFileName(Doc.PathName),
				RvtFileNameB = Path.GetFileName(linkedDoc.PathName),
				IsCompatible = linkedDoc.SiteLocation.IsCompatibleWith(Doc.SiteLocation),
				SiteElementIdA = Doc.SiteLocation.Id.IntegerValue,
				SiteElementIdB = linkedDoc.SiteLocation.Id.IntegerValue
			};

			result.Add(siteCompatibility);
		}

		return new Lib.Dto.BuiltDataSet(result, harvestInfo, "documentSiteCompatibilities", sourceFileModel);
	}

	public void SetLinkedDoc(List<Document> linkedDocs)
	{
		_linkedDocs = linkedDocs;
	}
}
