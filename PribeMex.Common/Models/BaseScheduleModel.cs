using System;

namespace PribeMex.Common.Models
{
    /// <summary>
    /// What a new task is built from; the derived type picks the kind of task.
    /// </summary>
    public class BaseScheduleModel
    {
        public string ProjectName { get; set; }
        public string ModelLocalPathName { get; set; }
        /// <summary>
        /// Set for a cloud model only.
        /// </summary>
        public Guid? ProjectGuid { get; set; }
        public Guid? ModelGuid { get; set; }
    }
}
