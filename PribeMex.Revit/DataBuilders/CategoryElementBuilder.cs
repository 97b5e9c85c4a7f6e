/*
 * Collects the document's ordinary elements and wraps them in an "elements" data set together with
 * an extract log record. The elements are every non-type element in any category from the
 * document's category settings, plus six site, base-point and sun-path categories collected on
 * their own. Family instances and views are then removed. BuildDataSet reports the collection name
 * and count to the progress model before the base class turns the list into models.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Autodesk.Revit.DB;
using PribeMex.Lib.Dto;
using PribeMex.Revit.Helpers;
using PribeMex.Revit.SharedProject.Models;
using Document = Autodesk.Revit.DB.Document;

namespace PribeMex.Revit.DataBuilders
{
    internal class CategoryElementBuilder : ElementModelElementBuilder, IBuilder
    {
        public CategoryElementBuilder(Document doc, ProgressStateModel progressStateModel, CancellationToken cancellationToken) : base(doc, progressStateModel, cancellationToken)
        {
        }

        /// <summary>
        /// revitLinkInstance is null when the host document is processed, and LinkInstanceId is
        /// then null too. The log strings are fixed labels describing how the elements were
        /// collected.
        /// </summary>
        public Lib.Dto.BuiltDataSet BuildDataSet(RevitLinkInstance revitLinkInstance, SourceFileModel sourceFileModel, int dataDropId)
        {
            var logModel = new RvtExtractLogModel(dataDropId)
            {
                RvtCollectorScope = "WhereElementIsNotElementType().OfCategory(i).ToElements()",
                RvtElemFilter = "All Other Elements by Category",
                LinkInstanceId = revitLinkInstance?.Id.IntegerValue
            };

            // The progress calls come before model building so the count is shown while the list
            // is converted.
            NotifyCollectionType("Elements");
            var elements = GetElements();
            SetProgressText($"Elements - {elements.Count}");
            NotifyCollectionSize(elements.Count);
            return new Lib.Dto.BuiltDataSet(BuildBaseModels(elements, revitLinkInstance), logModel, "elements", sourceFileModel);
        }

        protected override string GetRvtSysAbbrev(Element element)
        {
            return element.GetBuiltInParameterValue(BuiltInParameter.RBS_DUCT_PIPE_SYSTEM_ABBREVIATION_PARAM);
        }

        /// <summary>
        /// The site and base-point categories are collected separately and appended to the list. An
        /// element that also matched the category filter appears twice, as two objects, and is kept
        /// once by its id below.
        /// </summary>
        private List<Element> GetElements()
        {
            // The list is built by appending several collector results, so it can hold the same
            // element more than once until the grouping at the end.
            var elements = new List<Element>();
            var categories = Doc.Settings.Categories;
            var allCategories = new List<BuiltInCategory>();

            foreach (Category category in categories)
            {
                // The cast accepts any integer, so every category id from the settings is added
                // whether or not it names a built-in value.
                allCategories.Add((BuiltInCategory)category.Id.IntegerValue);
            }

            // Elements are matched individually rather than as type definitions.
            var allTypes = new FilteredElementCollector(Doc)
                .WhereElementIsNotElementType();

            // Matches an element whose category is any of the collected ones.
            var categoryFilter = new ElementMulticategoryFilter(allCategories);

            elements.AddRange(allTypes.WherePasses(categoryFilter));

            // Each of the following collectors ignores the element/type split and takes every
            // element of its category.
            elements.AddRange(new FilteredElementCollector(Doc)
                .OfCategory(BuiltInCategory.OST_SharedBasePoint)
                .ToElements());

            elements.AddRange(new FilteredElementCollector(Doc)
                .OfCategory(BuiltInCategory.OST_ProjectBasePoint)
                .ToElements());

            elements.AddRange(new FilteredElementCollector(Doc)
                .OfCategory(BuiltInCategory.OST_IOS_GeoSite)
                .ToElements());

            elements.AddRange(new FilteredElementCollector(Doc)
                .OfCategory(BuiltInCategory.OST_IOS_GeoLocations)
                .ToElements());

            elements.AddRange(new FilteredElementCollector(Doc)
                .OfCategory(BuiltInCategory.OST_SitePropertyLineSegment)
                .ToElements());

            elements.AddRange(new FilteredElementCollector(Doc)
                .OfCategory(BuiltInCategory.OST_SunPath)
                .ToElements());


            //get family instance element ids as integers
            var familyInstanceIds = new FilteredElementCollector(Doc)
                .OfClass(typeof(FamilyInstance))
                .ToElementIds().Select(x => x.IntegerValue).ToList();

            //get view element ids as integers
            var viewCollector = new FilteredElementCollector(Doc).OfClass(typeof(View));
            // Ids are turned into integers so Contains compares values rather than ElementId
            // objects.
            var views = viewCollector
                .ToElementIds().Select(x => x.IntegerValue).ToList();

            //get list of elements that are a family instance
            var familyInstances = elements.Where(x => familyInstanceIds.Contains(x.Id.IntegerValue)).ToList();

            //get list of elements that are a view
            var viewsAsElements = elements.Where(x => views.Contains(x.Id.IntegerValue)).ToList();

            //return elements minus the above two collections
            return elements.Except(familyInstances).Except(viewsAsElements).GroupBy(x => x.Id.IntegerValue).Select(x => x.First()).ToList();
        }

    }
}
