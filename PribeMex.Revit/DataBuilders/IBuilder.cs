/*
 * Contract for turning a Revit link instance and its source file model into a built data set for a
 * data drop.
 */
using PribeMex.Lib.Dto;
using Autodesk.Revit.DB;

namespace PribeMex.Revit.DataBuilders
{
    interface IBuilder
    {
        Lib.Dto.BuiltDataSet BuildDataSet(RevitLinkInstance revitLinkInstance, SourceFileModel sourceFileModel, int dataDropId);
    }
}
