using Prisalix.UI.Managers;

namespace PribeMex.Revit.SharedProject.Models
{
    /// <summary>
    /// The progress window shared by the builders of one sync, with the text put before and after
    /// each builder's status line (the step count and the file name).
    /// </summary>
    public class ProgressStateModel
    {
        public ProgressStateModel(IProgressManager progressManager)
        {
            ProgressManager = progressManager;
        }

        public IProgressManager ProgressManager { get; }

        public string PrependText { get; set; }

        public string AppendText { get; set; }
    }
}
