/*
 * Collects the parameters of model elements, both instance and type, as ElementParameterModel rows
 * in an "elementParameters" data set. GetElements picks non-type elements from the document's
 * categories plus a few fixed categories, can leave out named annotation categories, and drops
 * views. BuildDataSet then reads each element's parameters and, once per distinct type, its type's
 * parameters. Every row goes into a hash set keyed by ElementParameterComparer. The data set is
 * built from that set, so rows the comparer treats as equal appear once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Autodesk.Revit.DB;
using PribeMex.Lib.Dto;
using PribeMex.Revit.Helpers;
using PribeMex.Revit.SharedProject.Models;

namespace PribeMex.Revit.DataBuilders;

internal class ElementParameterBuilder : ElementBaseBuilder, IBuilder
{
	private readonly HashSet<ElementParameterModel> _elementParameterModelsHashed;
	private readonly List<string>? _annotationCategories;
	private readonly bool _skipAnnotation;

	public ElementParameterBuilder(
		Document doc,
		ProgressStateModel progressStateModel,
		CancellationToken cancellationToken,
		bool skipAnnotation,
		List<string>? annotationCategories = null
	) : base(doc, progressStateModel, cancellationToken)
	{
		var comparer = new ElementParameterComparer();
		_elementParameterModelsHashed = new HashSet<ElementParameterModel>(comparer);
		_skipAnnotation = skipAnnotation;
		_annotationCategories = annotationCategories;
	}

	public Lib.Dto.BuiltDataSet BuildDataSet(
		RevitLinkInstance? revitLinkInstance,
		SourceFileModel sourceFileModel,
		int dataDropId
	)
	{
		var harvestInfo = new RvtExtractLogModel(dataDropId)
		{
			RvtCollectorScope = "Parameter Data",
			RvtElemFilter = "All Element Parameters",
			LinkInstanceId = revitLinkInstance?.Id.IntegerValue
		};

		List<Element> elements = GetElements();
		SetProgressText($"Parameters - {elements.Count}");
		NotifyCollectionSize(elements.Count);

		// beenSet holds the types already read. A type's parameters are therefore recorded once,
		// under the GUID of the first element of that type that the loop reaches.
		var beenSet = new HashSet<Element>();

		var result = new List<BaseModel>();
		for (var index = 0; index < elements.Count; index++)
		{
			if (CancellationToken.IsCancellationRequested) throw new OperationCanceledException();
			Element element = elements[index];
			// A failure on one element is swallowed and the loop moves on. Models added before the
			// failure stay in the set.
			try
			{
				NotifyCollectionIncrement(index);
				IList<Parameter> parameters = element.GetParameters();
				AddParameterElements(parameters, element, false, result);

				Element type = Doc.GetElement(element.GetTypeId());
				if (type != null)
					if (!beenSet.Contains(type))
					{
						beenSet.Add(type);
						parameters = type.GetParameters();
						AddParameterElements(parameters, element, true, result);
					}
			}
			catch (Exception)
			{
				// Ignore problems here
			}
		}

		result = _elementParameterModelsHashed.Cast<BaseModel>().ToList();
		return new Lib.Dto.BuiltDataSet(result, harvestInfo, "elementParameters", sourceFileModel);
	}

	private List<Element> GetElements()
	{
		var result = new List<Element>();
		Categories categories = Doc.Settings.Categories;
		var builtInCategories = new List<BuiltInCategory>();
		foreach (Category cat in categories)
		{
			if (_skipAnnotation)
				if ((_annotationCategories?.Contains(cat.Name)).GetValueOrDefault())
					continue;

			builtInCategories.Add((BuiltInCategory)cat.Id.IntegerValue);
		}

		// These categories go into the filter in addition to whatever the category loop added.
		builtInCategories.Add(BuiltInCategory.OST_SharedBasePoint);
		builtInCategories.Add(BuiltInCategory.OST_ProjectBasePoint);
		builtInCategories.Add(BuiltInCategory.OST_CoordinationModelGroup);
		builtInCategories.Add(BuiltInCategory.OST_CoordinationModelLinks);
		builtInCategories.Add(BuiltInCategory.OST_RoomTags);
		builtInCategories.Add(BuiltInCategory.OST_ProjectInformation);

		var collector = new FilteredElementCollector(Doc)
			.WhereElementIsNotElementType();

		var multicatFilter = new ElementMulticategoryFilter(builtInCategories);
		result.AddRange(collector.WherePasses(multicatFilter));


		var viewCollector = new FilteredElementCollector(Doc)
			.OfClass(typeof(View));

		var views = viewCollector.ToElementIds().Select(x => x.IntegerValue);

		// Views are removed by matching element ids against a separate View collector, so any View
		// that passed the category filter is dropped.
		List<Element> viewsAsElements = result.Where(x => views.Contains(x.Id.IntegerValue)).ToList();

		result = result.Except(viewsAsElements).ToList();

		return result;
	}

	private void AddParameterElements(
		IList<Parameter> parameters,
		Element element,
		bool instance,
		List<BaseModel> result
	)
	{
		foreach (var parameter in parameters)
			try
			{
				// Parameters without a definition are skipped, because the parameter name comes
				// from the definition.
				if (parameter.Definition == null) continue;


				var model = new ElementParameterModel
				{
					InstanceOrType = instance,
					RvtGuid = element.UniqueId,
					IsShared = parameter.IsShared,
					ParameterId = parameter.Id.IntegerValue,
					ParameterName = parameter.Definition.Name,
					ParameterValue = parameter.GetParameterAsString(element)
				};

				if (model.IsShared)
				{
					model.ParameterGuid = parameter.GUID.ToString();
					// A shared parameter with no value is read again from the element by its
					// definition. For a type parameter, this looks it up on the instance passed
					// in.
					if (model.ParameterValue == null)
					{
						Parameter definitionParameter = element.get_Parameter(parameter.Definition);
						if (definitionParameter != null)
							model.ParameterValue = definitionParameter.GetParameterAsString(element);
					}
				}

				_elementParameterModelsHashed.Add(model);
				result.Add(model);
			}
			catch (Exception)
			{
				// ignored
			}
	}
}
