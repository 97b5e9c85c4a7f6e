/*
 * Ties the host document's Revit links to stored SourceFileModel entries. GetLinkedDocuments
 * resolves top-level link instances to open documents. DetermineRegisteredSourceFiles pairs those
 * documents and the host with stored models. GetSourceFilesAliases substitutes alias targets, and
 * GetEnabledLinkedDocuments filters documents by enabled models. DetermineRegisteredSourceFiles
 * and GetSourceFilesAliases change the models passed in (Registered, LinkedDocName, LastAlias)
 * instead of copying them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using PribeMex.Lib.Dto;


namespace PribeMex.Revit.Helpers
{
  public static class LinksHelper
  {
    /// <summary>
    /// Keeps documents whose file name equals an enabled model's LinkedDocName or LastAlias. The
    /// comparison uses == and is case-sensitive, unlike FindSourceFile.
    /// </summary>
    internal static List<Document> GetEnabledLinkedDocuments(List<Document> linkedDocuments, List<SourceFileModel> enabledSourceFiles)
    {
      return linkedDocuments.FindAll(doc => enabledSourceFiles.Any(s => s.LinkedDocName == Path.GetFileName(doc.PathName) || s.LastAlias == Path.GetFileName(doc.PathName) || s.LinkedDocName == Path.GetFileName(doc.PathName)));
    }

    /// <summary>
    /// Nested links are skipped, and an unloaded link is matched by its type name. Matches come
    /// from applicationDocuments by file name, ignoring case. Distinct removes repeats when one
    /// model is placed several times.
    /// </summary>
    public static List<Document> GetLinkedDocuments(DocumentSet applicationDocuments, Document doc)
    {
      List<Document> linkedDocuments = new List<Document>();
      FilteredElementCollector collector = new FilteredElementCollector(doc);
      List<Element> elementList = collector.OfCategory(BuiltInCategory.OST_RvtLinks).OfClass(typeof(RevitLinkInstance)).ToElements().ToList();

      foreach (Element element in elementList)
      {
        if (!(element is RevitLinkInstance revitLinkInstance))
          continue;
        RevitLinkType elementType = doc.GetElement(revitLinkInstance.GetTypeId()) as RevitLinkType;
        if (elementType != null && !elementType.IsNestedLink)
        {
          Document linkDoc = revitLinkInstance.GetLinkDocument();
          string fileName = linkDoc != null ? Path.GetFileName(linkDoc.PathName) : elementType.Name;
          foreach (Document checkDoc in applicationDocuments)
          {
            string checkFileName = Path.GetFileName(checkDoc.PathName);
            if (checkFileName != null && checkFileName.Equals(fileName, System.StringComparison.InvariantCultureIgnoreCase))
              linkedDocuments.Add(checkDoc);
          }
        }
      }

      return linkedDocuments.Distinct().ToList();
    }

    //Returns the list of models with registered and new links
    public static List<SourceFileModel> DetermineRegisteredSourceFiles(List<SourceFileModel> sourceFiles, List<Document> linkDocuments, int baseSourceFileId, Document baseDocument, bool skipMissingFiles = false)
    {
      //Create list of all registered and loaded sourcefiles
      List<SourceFileModel> registeredSourceFiles = new List<SourceFileModel>();

      //add registered + linked docs
      foreach (Document doc in linkDocuments)
      {
        SourceFileModel sourceFile = sourceFiles.FindSourceFile(doc);
        // With skipMissingFiles, documents that have no stored model are left out rather than
        // getting a new unregistered model.
        if (sourceFile == null & skipMissingFiles)
          continue;

        if (sourceFile != null)
          sourceFile.Registered = true;
        else
          sourceFile = new SourceFileModel { Name = Path.GetFileName(doc.PathName) };

        sourceFile.LinkedDocName = sourceFile.Name;
        registeredSourceFiles.Add(sourceFile);
      }

      //add main document (use file name)
      SourceFileModel sourceFileForCurrentDoc = sourceFiles.FirstOrDefault(x => x.Id == baseSourceFileId && x.Name == Path.GetFileName(baseDocument.PathName));
      if (sourceFileForCurrentDoc != null)
      {
        sourceFileForCurrentDoc.Registered = true;
        sourceFileForCurrentDoc.Name = Path.GetFileName(baseDocument.PathName);
        sourceFileForCurrentDoc.LinkedDocName = sourceFileForCurrentDoc.Name;
        registeredSourceFiles.Add(sourceFileForCurrentDoc);
      }

      //Set last alias as a "fixed" source file name
      registeredSourceFiles.ForEach(x => x.LastAlias = x.LastAlias ?? x.Name);

      return registeredSourceFiles;
    }

    /// <summary>
    /// When a model's LastAlias differs from its Name and another model is named LastAlias, that
    /// other model replaces it. It takes over the Registered flag, and its LinkedDocName points at
    /// the current file. Example: Name "B.rvt" with LastAlias "A.rvt" returns the "A.rvt" model
    /// with LinkedDocName "B.rvt".
    /// </summary>
    public static List<SourceFileModel> GetSourceFilesAliases(List<SourceFileModel> filteredSourceFiles, List<SourceFileModel> allSourceFiles)
    {
      List<SourceFileModel> filteredSourceFilesList = new List<SourceFileModel>();
      foreach (SourceFileModel sourceFile in filteredSourceFiles)
      {
        sourceFile.LinkedDocName = sourceFile.Name;
        if (sourceFile.Name == sourceFile.LastAlias)
        {
          filteredSourceFilesList.Add(sourceFile);
        }
        else
        {
          SourceFileModel file = allSourceFiles.FirstOrDefault(x => x.Name == sourceFile.LastAlias);
          if (file == null)
          {
            filteredSourceFilesList.Add(sourceFile);
          }
          else
          {
            file.Registered = sourceFile.Registered;
            file.LinkedDocName = sourceFile.Name;
            filteredSourceFilesList.Add(file);
          }
        }
      }
      return filteredSourceFilesList;
    }
  }
}
