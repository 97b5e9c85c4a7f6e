/*
 * Holds one row of the file list: the local path, the bare name, a checked flag and the linked
 * stored source file record.
 */
using PribeMex.Lib.Dto;

namespace PribeMex.IFC.Models
{
    public class InputFileModel
    {
        public string Filepath { get; set; }
        public string FileName { get; set; }
        public bool IsChecked { get; set; }
        public SourceFileModel SourceFileModel { get; set; }
    }
}
