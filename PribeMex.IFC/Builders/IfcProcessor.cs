/*
 * Parses each checked input file with IfcDataBuilder and uploads its elements and parameters as
 * two named data sets through a new DataUploaderService. Each call blocks until that upload ends
 * before it moves on to the next file. All uploaders share the CancellationTokenSource created in
 * the constructor.
 */
using PribeMex.Common.Helpers;
using PribeMex.Common.RestClient;
using PribeMex.IFC.Models;
using PribeMex.Lib.Dto;

namespace PribeMex.IFC.Builders
{
	/// <summary>
	/// Processes selected files
	/// </summary>
	internal class IfcProcessor
	{
		private DataUploaderService _dataUploaderService;
		private readonly CancellationTokenSource _cancellationTokenSource;

		public IfcProcessor()
		{
			_cancellationTokenSource = new CancellationTokenSource();
		}

		public void ProcessFiles(Prisalix.UI.Managers.IProgressManager progressManager,
			IList<InputFileModel> inputFiles, IItemsAsync itemsAsync)
		{
			foreach (var inputFile in inputFiles)
			{
				progressManager.SetStatusText("Processing " + inputFile.FileName);
				// The status text is set for every file, but unchecked files are skipped without
				// parsing or uploading.
				if (inputFile.IsChecked)
				{
					// Collect data
					var dataBuilder = new IfcDataBuilder(inputFile.Filepath);
					var uploadData = dataBuilder.RunDataCollection();

					// Upload data
					UploadResults(uploadData, inputFile.SourceFileModel, progressManager, itemsAsync);
				}
			}
		}

		private void UploadResults(IfcFileModel file, SourceFileModel sourceFileModel, Prisalix.UI.Managers.IProgressManager progressManager, IItemsAsync? itemsAsync)
		{
			// A new uploader is created for each file, and the field keeps only the most recent
			// one.
			_dataUploaderService = new DataUploaderService(itemsAsync, _cancellationTokenSource, sourceFileModel);
			_dataUploaderService.Start();

			// Elements
			var ifcElementExtractLog = new RvtExtractLogModel(0)
			{
				RvtElementCount = file.Elements.Count,
				RvtElemFilter = "None",
				RvtCollectorScope = "IFC Elements"
			};
			var elementDataSet = new BuiltDataSet(file.Elements, ifcElementExtractLog, "ifcElements", sourceFileModel);
			_dataUploaderService.AddItem(elementDataSet);

			// Parameters
			var ifcElementParameterLog = new RvtExtractLogModel(0)
			{
				RvtElementCount = file.ElementParameters.Count,
				RvtElemFilter = "None",
				RvtCollectorScope = "IFC Parameters"
			};
			var paramDataSet = new BuiltDataSet(file.ElementParameters, ifcElementParameterLog, "ifcElementParameters", sourceFileModel);
			_dataUploaderService.AddItem(paramDataSet);

			// This estimate is taken after both data sets are queued and is used to size the
			// progress bar.
			var uploadSize = _dataUploaderService.GetApproxUploadRemainingSize();

			_dataUploaderService.ProgressIncrement += progressManager.Increment;
			progressManager.Init(uploadSize);
			progressManager.SetStatusText($@"Uploading {uploadSize}");

			// Polls once a second until the remaining size reaches zero or the service reports
			// completion.
			while (_dataUploaderService.GetApproxUploadRemainingSize() > 0 && _dataUploaderService.IsComplete() == false)
			{
				Thread.Sleep(1000);
			}
		}

	}
}
