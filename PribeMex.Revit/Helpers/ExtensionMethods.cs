/*
 * Reads Revit elements and documents into plain values. It converts between feet and millimetres,
 * reads parameter values as normalized strings, finds one point for each element, finds the link
 * instance that shows a document inside a parent document, and matches documents to
 * SourceFileModel entries by file name. Parameter reads go through GetParameterValueAsString and
 * then GetCleanedParameterValue. GetPoint and GetFallbackPoint share a static per-type cache, so
 * the first element of each runtime type decides how later elements of that type are located.
 */
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using PribeMex.Lib;
using PribeMex.Lib.Dto;
using PribeMex.Lib.Helpers;

namespace PribeMex.Revit.Helpers
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Returns the first RevitLinkInstance in parentDoc whose loaded link document equals
        /// document. Returns null when parentDoc is null, when no instance matches, or when a link
        /// is unloaded (GetLinkDocument gives null). If the same model is placed several times,
        /// only the first instance in collector order is returned.
        /// </summary>
        public static RevitLinkInstance GetDocumentRevitLinkInstance(this Document document, Document parentDoc = null)
        {
            if ( parentDoc != null)
            {
                var links = new FilteredElementCollector(parentDoc)
                    .OfCategory(BuiltInCategory.OST_RvtLinks)
                    .WhereElementIsNotElementType()
                    .OfClass(typeof(RevitLinkInstance))
                    .Cast<RevitLinkInstance>()
                    .ToList();

                foreach (var link in links)
                {
                    var linkedDoc = link.GetLinkDocument();
                    if (linkedDoc != null && linkedDoc.Equals(document))
                        return link;

                }
            }
            return null ;
        }

        /// <summary>
        /// Maps false to Cancelled rather than Failed, so Revit sees a false outcome as a cancel,
        /// not an error.
        /// </summary>
        public static Result ConvertToResult(this bool result) {
            return result ? Result.Succeeded : Result.Cancelled;
        }

        /// <summary>
        /// The explicit cast to decimal throws OverflowException for NaN, infinity or results
        /// beyond the decimal range.
        /// </summary>
        public static decimal FeetToMmConverter(this double value) {
            return (decimal)(value * DefinedConstants.FeetToMM);
        }
        public static double MmToFeetConverter(this decimal value) {
            return (double)value / DefinedConstants.FeetToMM;
        }

        /// <summary>
        /// Whitespace-only input counts as empty, so "  " also yields alternative; any other
        /// initial value is returned untrimmed.
        /// </summary>
        public static string IfEmpty(this string initial, string alternative )
        {
            if ( string.IsNullOrEmpty(initial) || string.IsNullOrWhiteSpace( initial ))
                return alternative;

            return initial;
        }

        /// <summary>
        /// The null-conditional gives null rather than throwing when the workset table returns no
        /// workset.
        /// </summary>
        public static string GetWorksetName( this Element element, Document document)
        {
            return document.GetWorksetTable().GetWorkset( element.WorksetId )?.Name;
        }

        /// <summary>
        /// Takes the first shared parameter whose name matches parameterName exactly (ordinal,
        /// case-sensitive). Returns empty when none exists or its value cleans to blank, null when
        /// reading throws, and otherwise the cleaned value.
        /// </summary>
        public static string GetSharedNamedParameter(this Element element, string parameterName)
        {
            try
            {
                var parameter = element.GetParameters()
                    .Where( p => p.IsShared)
                    .FirstOrDefault( p => p.Definition.Name.Equals( parameterName ) );

                if ( parameter == null)
                    return string.Empty;

                return GetCleanedParameterValue( GetParameterValueAsString( parameter ) );
            }
            catch ( Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// A missing parameter passes null through and comes back as an empty string; exceptions
        /// are not caught here.
        /// </summary>
        public static string GetBuiltInParameterValue(this Element element, BuiltInParameter builtInParameter)
        {
            var parameter = element.get_Parameter( builtInParameter );
            return GetCleanedParameterValue( parameter?.GetParameterValueAsString() );
        }
        
        /// <summary>
        /// A blank value and the literal "0" both become empty, so an unset parameter and a numeric
        /// zero look the same to callers.
        /// </summary>
        private static string GetCleanedParameterValue(string parameterValue)
        {
            parameterValue = parameterValue?.CleanString();   
            if (string.IsNullOrWhiteSpace(parameterValue)) return string.Empty;
            if (parameterValue == "0") return string.Empty;
            return parameterValue;
        }

        /// <summary>
        /// Numeric specs in the list below are converted from internal units to fixed metric units,
        /// so the output does not follow the project's display units. Other specs use
        /// AsValueString, which formats in the document's units. Any exception, including
        /// SEHException from bad formats, leaves the result null.
        /// </summary>
        private static string GetParameterValueAsString(this Parameter parameter)
        {
            //Use Storage type if it is a string - there are reports that AsValueString is very slow
            if (parameter.StorageType == StorageType.String) return parameter.AsString();
            
            string valueString = null;
            const int rounding = 4;

            try
            {
                var dataType = parameter.Definition.GetDataType();
                if (dataType.TypeId.Equals(SpecTypeId.Area.TypeId))//Square meters
                    valueString = GetConvertedUnits(parameter, rounding, UnitTypeId.SquareMeters);

                else if (dataType.TypeId.Equals(SpecTypeId.Length.TypeId))//Millimeters
                    valueString = GetConvertedUnits(parameter, rounding, UnitTypeId.Millimeters);

                else if (dataType.TypeId.Equals(SpecTypeId.Volume.TypeId))//Cubic Meters
                    valueString = GetConvertedUnits(parameter, rounding, UnitTypeId.CubicMeters);
                
                else if (dataType.TypeId.Equals(SpecTypeId.Angle.TypeId))//Degrees    
                    valueString = GetConvertedUnits(parameter, rounding, UnitTypeId.Degrees);

                else if (dataType.TypeId.Equals(SpecTypeId.Slope.TypeId))//Degrees    
                    valueString = GetConvertedUnits(parameter, rounding, UnitTypeId.SlopeDegrees);

                else if (dataType.TypeId.Equals(SpecTypeId.Currency.TypeId))//Currency
                    valueString = GetConvertedUnits(parameter, rounding, UnitTypeId.Currency);
                else if (dataType.TypeId.Equals(SpecTypeId.MassDensity.TypeId ))//KG/M3
                    valueString = GetConvertedUnits(parameter, rounding, UnitTypeId.KilogramsPerCubicMeter);
                else
                {
                    valueString = parameter.AsValueString();
                }
            }
            catch (SEHException) // Bad data formats return SEHException
            {
               
            }
            catch (Exception)
            {
          
            }

            return valueString;
        }
        
        /// <summary>
        /// Rounds to the given number of decimals and formats with InvariantCulture, so the
        /// separator is always a dot. Example: a length stored as 1.0 foot converts to 304.8 mm and
        /// gives "304.8"; 0.00002 mm rounds to "0".
        /// </summary>
        private static string GetConvertedUnits(Parameter parameter, int rounding, ForgeTypeId desiredUnitType)
        {
            return Math.Round(UnitUtils.ConvertFromInternalUnits(parameter.AsDouble(), desiredUnitType), rounding).ToString(CultureInfo.InvariantCulture);
        }

        public static string GetParameterAsString(this Parameter parameter, Element element)
        {
            var value = GetParameterValueAsString(parameter);
            if (value == null) return null;
            return value.CleanString() ?? string.Empty;
        }

        /// <summary>
        /// Entries with a null Definition are dropped because callers read Definition.Name and
        /// GetDataType without checking.
        /// </summary>
        public static List<Parameter> GetParameters( this Element element )
        {
            var parameters = new List<Parameter>();
            foreach (Parameter p in element.Parameters )
            {
                if ( p.Definition == null ) continue;
                parameters.Add( p );
            }
            return parameters;
        }


        /// <summary>
        /// Maps a runtime type to true when reading Coord through dynamic worked, or false when
        /// GetFallbackPoint is used. It is filled lazily by GetPoint and shared by all calls.
        /// </summary>
        static Dictionary<Type, bool> pointTypeIsCoordinateBased = new Dictionary<Type, bool>();
        /// <summary>
        /// Elements without a Location give the origin, not null. On a cache miss, listed types use
        /// the fallback and other types try a dynamic Coord read. If that read throws, for example
        /// because the type has no Coord member, the type is cached as false, so the exception
        /// occurs at most once per type.
        /// </summary>
        public static XYZ GetPoint(this Element element)
        {
            if (element.Location == null) return new XYZ();

            XYZ location;
            Type elementType = null;

            try
            {
                elementType = element.GetType();
                if (pointTypeIsCoordinateBased.TryGetValue(elementType, out bool coordBased))
                {
                    location = coordBased ? (XYZ)((dynamic)element).Coord : GetFallbackPoint( element );
                    return location;
                }

                var fallbackTypes = element is DetailLine;
                fallbackTypes = fallbackTypes || element is DetailArc;
                fallbackTypes = fallbackTypes || element is ModelLine;
                fallbackTypes = fallbackTypes || element is Area;
                fallbackTypes = fallbackTypes || element is ImportInstance;
                fallbackTypes = fallbackTypes || element is IndependentTag;
                fallbackTypes = fallbackTypes || element is RevitLinkInstance;
                fallbackTypes = fallbackTypes || element is ReferencePlane;
                fallbackTypes = fallbackTypes || element is Floor;
                fallbackTypes = fallbackTypes || element is Wall;
                fallbackTypes = fallbackTypes || element is WallFoundation;
                fallbackTypes = fallbackTypes || element is Dimension;
                fallbackTypes = fallbackTypes || element is Grid;
                fallbackTypes = fallbackTypes || element is ElevationMarker;
                fallbackTypes = fallbackTypes || element is Level;
                fallbackTypes = fallbackTypes || element is AreaReinforcement;
                fallbackTypes = fallbackTypes || element is Viewport;
                fallbackTypes = fallbackTypes || element is BeamSystem;
                fallbackTypes = fallbackTypes || element is Room;
                fallbackTypes = fallbackTypes || element is Rebar;
                fallbackTypes = fallbackTypes || element is Stairs;
                fallbackTypes = fallbackTypes || element is FilledRegion;
                fallbackTypes = fallbackTypes || element is Hub;
                fallbackTypes = fallbackTypes || element is AnalyticalMember;
                fallbackTypes = fallbackTypes || element is AnalyticalPanel;
                fallbackTypes = fallbackTypes || element is ReferencePoint;
                fallbackTypes = fallbackTypes || element is ScheduleSheetInstance;
                fallbackTypes = fallbackTypes || element is BasePoint;

                if ( fallbackTypes) 
                {
                    location = GetFallbackPoint( element );
                    pointTypeIsCoordinateBased[elementType] = false;
                }
                else
                {
                    location = ((dynamic)element).Coord;
                    pointTypeIsCoordinateBased[elementType] = true;
                }
            }
            catch (Exception)
            {
                location = GetFallbackPoint( element );
                pointTypeIsCoordinateBased[elementType] = false;
            }

            return location;
        }

        /// <summary>
        /// Any exception from OfPoint, including a null transform, returns the input point
        /// unchanged.
        /// </summary>
        public static XYZ TransformPoint( this XYZ location, Transform transform)
        {
            try
            {
                return transform.OfPoint( location );
            }
            catch ( Exception e )
            {
                return location;
            }
        }

        /// <summary>
        /// Arcs and ellipses give their centre, other curves their start point (GetEndPoint(0)),
        /// and a LocationPoint gives its Point. Other Location kinds or an exception give null, so
        /// GetPoint can return null.
        /// </summary>
        static XYZ GetFallbackPoint( Element element )
        {

            try
            {

                var location = element.Location;
                if (location is LocationCurve locationCurve)
                {
                    try
                    {
                        if (locationCurve.Curve is Arc curve)
                            return curve.Center;
                        if (locationCurve.Curve is Ellipse ellipse)
                            return ellipse.Center;
                        return locationCurve.Curve.GetEndPoint(0);
                    }
                    catch (Exception e)
                    {
                        return null;
                    }
                }

                if (location is LocationPoint locationPoint)
                    return locationPoint.Point;
            }
            catch ( Exception e )
            {
            }

            return null;
        }

        /// <summary>
        /// Compares the document's file name, ignoring case, with each model's Name or
        /// LinkedDocName, and the first match wins. On a miss, "_" plus the Revit username is
        /// removed and the search repeats. With username user1, "Model_user1.rvt" becomes
        /// "Model.rvt". Replace removes every occurrence, not only a trailing one.
        /// </summary>
        public static SourceFileModel FindSourceFile( this List<SourceFileModel> sourceFiles, Document doc )
        {
            if ( doc == null ) return null;

            var docName = System.IO.Path.GetFileName( doc.PathName );
            var sourceFile = sourceFiles.FirstOrDefault( x => string.Equals( docName, x.Name, StringComparison.OrdinalIgnoreCase ) || string.Equals( docName, x.LinkedDocName, StringComparison.OrdinalIgnoreCase ) );
            if ( sourceFile == null ) //try without username
            {
                var docWithoutUser = docName.Replace( "_" + doc.Application.Username, string.Empty );
                sourceFile = sourceFiles.FirstOrDefault( x => string.Equals( docWithoutUser, x.Name, StringComparison.OrdinalIgnoreCase ) || string.Equals( docWithoutUser, x.LinkedDocName, StringComparison.OrdinalIgnoreCase ) );
            }

            return sourceFile;
        }

        /// <summary>
        /// Does the same first-pass match for a bare file name; no username stripping is tried.
        /// </summary>
        public static SourceFileModel FindSourceFile(this List<SourceFileModel> sourceFiles, string docName)
        {
            if (docName == null) return null;

            var sourceFile = sourceFiles.FirstOrDefault(x => string.Equals(docName, x.Name, StringComparison.OrdinalIgnoreCase) || string.Equals(docName, x.LinkedDocName, StringComparison.OrdinalIgnoreCase));
            return sourceFile;
        }
    }
}
