/*
 * Gathers document-level facts from a Revit model into one flat list of DocumentModel rows and
 * returns them as a "documents" data set. BuildDataSet sets the progress message and then calls
 * each private collector in turn, appending its rows: start view, worksets, phases, design
 * options, families, then project units. HarvestType says which collector made each row. Most
 * collectors fill id and kind fields they cannot supply with "-1" or placeholder text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Autodesk.Revit.DB;
using Newtonsoft.Json;
using PribeMex.Lib.Dto;
using PribeMex.Revit.Helpers;
using PribeMex.Revit.SharedProject.Models;

namespace PribeMex.Revit.DataBuilders;

internal class DocumentBuilder : ElementBaseBuilder, IBuilder
{
	internal DocumentBuilder(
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
		// The link instance id is null when the host document itself is harvested; otherwise it is
		// the element id of the link instance.
		var harvestInfo = new RvtExtractLogModel(dataDropId)
		{
			RvtCollectorScope = "Document",
			RvtElemFilter = "MultipleData",
			LinkInstanceId = revitLinkInstance?.Id.IntegerValue
		};

		NotifyCollectionType("Documents"); //set the progress message

		var startViewModel = GetStartView();

		var result = new List<BaseModel> { startViewModel }; //Store the startview model (we only have 1 in here)

		result.AddRange(GetWorkset());

		result.AddRange(GetPhase());

		result.AddRange(GetDesignOption());

		result.AddRange(GetFamily());

		result.AddRange(GetProjectUnits());

		//Done, return the dataSet object.
		return new Lib.Dto.BuiltDataSet(result, harvestInfo, "documents", sourceFileModel);
	}

	private DocumentModel GetStartView()
	{
		// The start view id comes from the document's starting view settings. If the lookup finds
		// no element, the null checks below give the "NoStartViewFound" name and the "-1" id.
		var startView = Doc.GetElement(StartingViewSettings.GetStartingViewSettings(Doc).ViewId);
		var startViewModel = new DocumentModel
		{
			HarvestType = "StartView",
			ItemValue = startView?.Name ?? "NoStartViewFound",
			ItemValueElementId = startView?.Id.IntegerValue.ToString() ?? "-1",
			ItemGuid = (startView?.UniqueId).IfEmpty("nullStartView"),
			ItemKind = "NoKind",
			KindElementId = -1,
			KindGuid = "-1"
		};
		return startViewModel;
	}

	private List<DocumentModel> GetWorkset()
	{
		var result = new List<DocumentModel>();
		// The collector takes every workset the document has, with no kind filter, so each row
		// keeps the workset kind in ItemKind to tell them apart.
		var workSetModels = new FilteredWorksetCollector(Doc)
			.ToWorksets();
		foreach (Workset? workset in workSetModels)
			result.Add(new DocumentModel
			{
				HarvestType = "Worksets",
				ItemValue = workset?.Name ?? "NoWorksetNameFound",
				ItemValueElementId = workset?.Id.ToString() ?? "-1",
				ItemGuid = workset?.UniqueId.ToString() ?? "nullWorkset",
				ItemKind = workset?.Kind.ToString(),
				KindElementId = -1,
				KindGuid = "-1"
			});

		return result;
	}

	private List<DocumentModel> GetPhase()
	{
		var result = new List<DocumentModel>();
		var phases = Doc.Phases;
		foreach (Phase phase in phases)
		{
			var phaseModel = new DocumentModel
			{
				HarvestType = "Phases",
				ItemValue = phase.Name ?? "NoPhaseNameFound",
				ItemValueElementId = phase?.Id.ToString() ?? "-1",
				ItemGuid = phase.UniqueId.IfEmpty("nullPhase"),
				ItemKind = "NoKind",
				KindElementId = -1,
				KindGuid = "-1"
			};
			result.Add(phaseModel);
		}

		return result;
	}

	private List<DocumentModel> GetDesignOption()
	{
		var result = new List<DocumentModel>();
		var collector = new FilteredElementCollector(Doc);
		IList<Element> designOptions = collector.OfClass(typeof(DesignOption)).ToElements();
		foreach (Element item in designOptions)
		{
			var designOptionModel = new DocumentModel
			{
				HarvestType = "DesignOptions",
				ItemValue = item.Name ?? "NoDesignOptionNameFound",
				ItemValueElementId = item?.Id.ToString() ?? "-1",
				ItemGuid = item.UniqueId.IfEmpty("nullDesignOption")
			};
			try
			{
				// The owning option set is found through the design option's OPTION_SET_ID
				// parameter. If reading the parameter or resolving the set throws, the catch marks
				// ItemKind "failedToGetSet" and leaves the set id and GUID unassigned.
				var optionSet = item.Document.GetElement(
					item.get_Parameter(BuiltInParameter.OPTION_SET_ID).AsElementId()
				);
				designOptionModel.ItemKind = optionSet.Name;
				designOptionModel.KindElementId = optionSet.Id.IntegerValue;
				designOptionModel.KindGuid = optionSet.UniqueId;
			}
			catch (Exception)
			{
				designOptionModel.ItemKind = "failedToGetSet";
			}

			result.Add(designOptionModel);
		}

		return result;
	}

	private List<DocumentModel> GetFamily()
	{
		var result = new List<DocumentModel>();
		var collector = new FilteredElementCollector(Doc);
		var families = collector.OfClass(typeof(Family)).ToElements().Cast<Family>();
		foreach (Family? family in families)
		{
			var familyModel = new DocumentModel
			{
				HarvestType = "FamilyList",
				ItemValue = family.Name ?? "NoFamilyNameFound",
				ItemValueElementId = family?.Id.ToString() ?? "-1",
				ItemGuid = family.UniqueId.IfEmpty("nullFamily")
			};
			try
			{
				// The kind fields are assigned after the category lookup. If reading
				// FamilyCategory throws, none of the three is set, but the row is still added.
				familyModel.ItemKind = family.FamilyCategory.Name;
				familyModel.KindElementId = -1;
				familyModel.KindGuid = "-1";
			}
			catch (Exception)
			{
				// ignored
			}

			result.Add(familyModel);
		}

		return result;
	}

	private List<DocumentModel> GetProjectUnits()
	{
		List<DocumentModel> result = [];

		Units projectUnits = Doc.GetUnits();
		// Units are reported for every measurable spec the API defines, not only for those the
		// model uses.
		ISet<ForgeTypeId> specs = UnitUtils.GetAllMeasurableSpecs();

		foreach (ForgeTypeId spec in specs)
		{
			FormatOptions formatOptions = projectUnits.GetFormatOptions(spec);
			var documentModel = new DocumentModel
			{
				HarvestType = "ProjectUnits",
				ItemKind = spec.TypeId,
				ItemValue = JsonConvert.SerializeObject(formatOptions)
			};
			result.Add(documentModel);
		}

		return result;
	}
}
