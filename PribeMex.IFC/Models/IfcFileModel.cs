/*
 * Groups a file path with two lists of base model entries, one for elements and one for element
 * parameters.
 */
using System.Collections.Generic;
using PribeMex.Lib.Dto;

namespace PribeMex.IFC.Models
{
    internal class IfcFileModel
    {
        public string Filepath { get; set; }
        public List<BaseModel> Elements { get; set; }
        public List<BaseModel> ElementParameters { get; set; }
    }
}
