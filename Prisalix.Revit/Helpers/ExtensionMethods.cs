/*
 * Adds a helper that renders a Revit parameter's value as text, choosing the accessor by its
 * storage type.
 */
using System;
using Autodesk.Revit.DB;

namespace Prisalix.Revit.Helpers
{
    public static class ExtensionMethods
    {
        public static string GetParameterValueAsString(this Parameter parameter)
        {
            string value;
            switch (parameter.StorageType)
            {
                case StorageType.ElementId:
                    // Gives the id's numeric text, not the name of the element it refers to.
                    value = parameter.AsElementId().ToString();
                    break;
                case StorageType.Integer:
                    value = parameter.AsInteger().ToString();
                    break;
                case StorageType.String:
                    value = parameter.AsString();
                    break;
                case StorageType.Double:
                    // Doubles go through AsValueString, so the text follows the document's display
                    // units and formatting rather than Revit's internal units.
                    value = parameter.AsValueString();
                    break;
                default:
                    // Any other storage type, such as None, falls back to AsString.
                    value = parameter.AsString();
                    break;
            }

            return value;
        }

  
    }
}
