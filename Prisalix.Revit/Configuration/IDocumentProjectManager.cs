/*
 * Contract for reading and saving typed configuration in a Revit document, either on its project
 * information or in a named data store.
 */
using System;
using Autodesk.Revit.DB;

namespace Prisalix.Revit.Configuration
{
    public interface IDocumentProjectManager
    {
        T GetConfiguration<T>(Document document, Guid schemaId);
        T GetConfiguration<T>(Document document, Guid schemaId, string dataStoreName);
        void SaveConfiguration(Document document, object data, Guid schemaId, string schemaName);
        void SaveConfiguration(Document document, object data, Guid schemaId, string schemaName, string dataStoreName);
    }
}
