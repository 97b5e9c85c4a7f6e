/*
 * Shared base for the data builders: it holds the document, progress state and cancellation token,
 * fills the common element identity fields and drives progress reporting. Status text is wrapped
 * in the progress model's prepend and append text. NotifyCollectionSize must run before
 * NotifyCollectionIncrement, because it sets the step that the increment divides by.
 */
using System;
using System.Threading;
using Autodesk.Revit.DB;
using PribeMex.Lib.Dto;
using PribeMex.Revit.Helpers;
using PribeMex.Revit.SharedProject.Models;

namespace PribeMex.Revit.DataBuilders;

internal class ElementBaseBuilder
{
	protected readonly Document Doc;
	private readonly ProgressStateModel _progressStateModel;
	protected readonly CancellationToken CancellationToken;
	private int _progressNotify;

	protected ElementBaseBuilder(
		Document doc,
		ProgressStateModel progressStateModel,
		CancellationToken cancellationToken
	)
	{
		Doc = doc;
		_progressStateModel = progressStateModel;
		CancellationToken = cancellationToken;
	}

	protected void InitElementDataModel(Document document, Element element, ElementDataModel elementDataModel)
	{
		elementDataModel.RvtCategory = element.Category?.Name ?? ElementDataModel.NoCategoryFound;
		elementDataModel.RvtElementId = element.Id.IntegerValue;
		elementDataModel.RvtGuid = element.UniqueId;
		ElementId typeId = element.GetTypeId();
		// Family and type names are set only when the element's type id resolves to an
		// ElementType. Otherwise those fields keep whatever they already held.
		if (document.GetElement(typeId) is ElementType elementType)
		{
			elementDataModel.RvtFamilyName = elementType.FamilyName;
			elementDataModel.RvtTypeName = elementType.Name;
		}
	}

	protected void NotifyCollectionType(string dataType)
	{
		_progressStateModel.ProgressManager
			.SetStatusText($"{_progressStateModel.PrependText} Collecting Data for {dataType} {_progressStateModel.AppendText}");
	}

	protected void SetProgressText(string progress)
	{
		_progressStateModel.ProgressManager
			.SetStatusText($"{_progressStateModel.PrependText} {progress} {_progressStateModel.AppendText}");
	}

	protected void NotifyCollectionSize(int count)
	{
		// The bar moves in steps of about one percent. For 250 items the step is 2, so indices 0,
		// 2, 4 and so on each add 2. Below 200 items the step is 1. The floor of 1 also keeps the
		// modulo from dividing by zero.
		_progressNotify = Math.Max(count / 100, 1);
		_progressStateModel.ProgressManager.Init(count);
	}

	protected void NotifyCollectionIncrement(int index)
	{
		if (index % _progressNotify == 0) _progressStateModel.ProgressManager.Increment(_progressNotify);
	}
}
