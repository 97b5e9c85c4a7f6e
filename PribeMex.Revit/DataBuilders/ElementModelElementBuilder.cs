/*
 * Turns a list of Revit elements into ElementModel rows that carry identity, type, workset, common
 * parameter values, system data and a position in millimetres. BuildBaseModels walks the list with
 * progress and cancellation checks. For each element it fills the instance fields, then the type
 * fields from the element's type, then the system fields, and last the base class's identity
 * fields. For elements from a linked model, the position is moved into host coordinates with the
 * link's transform. A failure on any element is logged and rethrown, so the whole build stops.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.IFC;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using PribeMex.Common.Helpers;
using Newtonsoft.Json;
using PribeMex.Lib.Dto;
using PribeMex.Revit.Helpers;
using PribeMex.Revit.SharedProject.Models;

namespace PribeMex.Revit.DataBuilders;

internal partial class ElementModelElementBuilder : ElementBaseBuilder
{
	public ElementModelElementBuilder(
		Document doc,
		ProgressStateModel progressStateModel,
		CancellationToken cancellationToken
	) : base(doc, progressStateModel, cancellationToken)
	{
	}

	protected List<BaseModel> BuildBaseModels(List<Element> elements, RevitLinkInstance? revitLinkInstance)
	{
		var result = new List<BaseModel>();

		NotifyCollectionSize(elements.Count);
		for (var index = 0; index < elements.Count; index++)
		{
			// Cancellation is checked before each element, and the throw ends the build without
			// returning a partial result.
			if (CancellationToken.IsCancellationRequested) throw new OperationCanceledException();
			Element element = elements[index];

			try
			{
				NotifyCollectionIncrement(index);
				var elementModel = new ElementModel();
				SetLinkAndTransform(revitLinkInstance, elementModel, element);

				ElementId typeId = element.GetTypeId();
				Element? elementType = Doc.GetElement(typeId);
				// Only types that are family symbols report whether their family is in-place. For
				// other types IsInPlaceFamily is left unset.
				if (Doc.GetElement(typeId) is FamilySymbol familySymbol)
				{
					elementModel.IsInPlaceFamily = familySymbol.Family.IsInPlace;
				}

				elementModel.RvtWorkset = element.GetWorksetName(Doc);
				elementModel.RvtAssetCode = element.GetSharedNamedParameter("Asset Code");
				elementModel.RvtElemComments = element.GetBuiltInParameterValue(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
				elementModel.RvtElemMark = element.GetBuiltInParameterValue(BuiltInParameter.ALL_MODEL_MARK);
				elementModel.RvtElemName = element.Name;

				// The IFC GUID is derived from the element with sub-element index 0.
				elementModel.IFCGuid = ExporterIFCUtils.CreateSubElementGUID(element, 0);

				// Without a type element, every type-level field gets an empty string, so these
				// fields are always assigned.
				if (elementType != null)
				{
					elementModel.RvtDesignationCode = elementType.GetSharedNamedParameter("Designation Code");
					elementModel.RvtAssemblyCode = elementType.GetBuiltInParameterValue(
						BuiltInParameter.UNIFORMAT_CODE
					);
					elementModel.RvtKeynote = elementType.GetBuiltInParameterValue(BuiltInParameter.KEYNOTE_PARAM);
					elementModel.RvtTypeDescription =
						elementType.GetBuiltInParameterValue(BuiltInParameter.ALL_MODEL_DESCRIPTION);
					elementModel.RvtTypeComments =
						elementType.GetBuiltInParameterValue(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS);
					elementModel.RvtTypeMark = elementType.GetBuiltInParameterValue(BuiltInParameter.ALL_MODEL_TYPE_MARK);
				}
				else
				{
					elementModel.RvtDesignationCode = string.Empty;
					elementModel.RvtAssemblyCode = string.Empty;
					elementModel.RvtKeynote = string.Empty;
					elementModel.RvtTypeDescription = string.Empty;
					elementModel.RvtTypeComments = string.Empty;
					elementModel.RvtTypeMark = string.Empty;
				}

				SetSysParameters(elementModel, element);

				// Category, element id, GUID, and family and type names are filled last by the
				// shared base helper.
				InitElementDataModel(Doc, element, elementModel);

				result.Add(elementModel);
			}
			catch (Exception e)
			{
				EventErrorLogger.LogError(e);
				throw;
			}
		}

		return result;
	}

	private void SetLinkAndTransform(RevitLinkInstance? revitLinkInstance, ElementModel elementModel, Element element)
	{
		XYZ? point = element.GetPoint();
		if (revitLinkInstance != null)
		{
			elementModel.LinkInstanceId = revitLinkInstance.Id.IntegerValue;
			elementModel.LinkInstanceName =
				revitLinkInstance.GetBuiltInParameterValue(BuiltInParameter.RVT_LINK_INSTANCE_NAME);
			Transform transform = revitLinkInstance.GetTransform();
			// Revit stores lengths in feet, so the link transform is applied to the point first
			// and the converter then gives millimetres. An element with no point gets no position.
			point = point?.TransformPoint(transform);
		}

		if (point != null)
		{
			elementModel.RvtPosX = point.X.FeetToMmConverter();
			elementModel.RvtPosY = point.Y.FeetToMmConverter();
			elementModel.RvtPosZ = point.Z.FeetToMmConverter();
		}
	}

	private void SetSysParameters(ElementModel elementModel, Element element)
	{
		elementModel.RvtSysName = element.GetBuiltInParameterValue(BuiltInParameter.RBS_SYSTEM_NAME_PARAM);
		elementModel.RvtSysClass = element.GetBuiltInParameterValue(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM);

		elementModel.RvtSysAbbrev = GetRvtSysAbbrev(element);

		// Takes the first non-empty value in this order: panel MCB, panel subsystem abbreviation,
		// system abbreviation, duct system type (an unset parameter reads as empty, not null).
		elementModel.RvtSysType =
			element.GetBuiltInParameterValue(BuiltInParameter.RBS_ELEC_PANEL_MCB_PARAM).IfEmpty(null) ??
			element.GetBuiltInParameterValue(BuiltInParameter.RBS_ELEC_PANEL_SUBSYSTEM_ABBREV_PARAM).IfEmpty(null) ??
			element.GetBuiltInParameterValue(BuiltInParameter.RBS_SYSTEM_ABBREVIATION_PARAM).IfEmpty(null) ??
			element.GetBuiltInParameterValue(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM);
	}
}
