/*
 * Stores configuration objects as JSON strings in Revit extensible storage, and reads them back.
 * Storage is either on the document's ProjectInformation element or on a DataStorage element found
 * by its prefixed name. Each schema made here holds a single string field; saving serializes with
 * Json.NET inside a transaction, while reading looks the schema up, deserializes, and falls back
 * to default(T) when anything is missing. For workshared documents, the ProjectInformation path
 * first synchronizes with central if that element is not current. Saving there also checks out the
 * "Project Info" workset and, when something was checked out, synchronizes again to relinquish it.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json;

// ReSharper disable PossibleNullReferenceException

namespace Prisalix.Revit.Configuration
{
    public class DocumentProjectManager : IDocumentProjectManager
    {
        /// <summary>
        /// Name of the one string field in every schema built here; reads take the JSON from this
        /// same field.
        /// </summary>
        private static readonly string FieldId = "ConfigAsJson";
        /// <summary>
        /// Prefixed to every DataStorage name so that add-in stores can be found by name, e.g.
        /// "Prefs" becomes "PrisalixDataStore__Prefs".
        /// </summary>
        private static readonly string DataStorePrefix = "PrisalixDataStore__";

        /// <summary>
        /// Reads from ProjectInformation and returns default(T) for a null document. When a
        /// workshared document's ProjectInformation is not current with central, it synchronizes
        /// first, so the JSON read reflects central.
        /// </summary>
        public T GetConfiguration<T>(Document document, Guid schemaId)
        {
            T result = default(T);

            if (document == null)
                return result;
            if (document.IsWorkshared)
            {
                if (!IsProjectInformationCurrentWithCentral(document))
                {
                    SyncWithCentral(document);
                }
            }
            return GetElementConfiguration(schemaId, document.ProjectInformation, result);
        }

        /// <summary>
        /// Searches only DataStorage elements carrying an entity of this schema, then matches the
        /// prefixed name, so "Prefs" matches "PrisalixDataStore__Prefs". SingleOrDefault throws if
        /// two such stores share that name. Returns default(T) when none exists; unlike the
        /// ProjectInformation overload, it does no sync with central.
        /// </summary>
        public T GetConfiguration<T>(Document document, Guid schemaId, string dataStoreName)
        {
            T result = default(T);

            if (document == null)
                return result;

            var filter = new ExtensibleStorageFilter(schemaId);

            dataStoreName = DataStorePrefix + dataStoreName;

            var dataStorage = new FilteredElementCollector(document)
                .OfClass(typeof(DataStorage))
                .WherePasses(filter).SingleOrDefault(e => dataStoreName.Equals(e.Name)) as DataStorage;

            if (dataStorage == null)
                return result;

            return GetElementConfiguration(schemaId, dataStorage, result);
        }

        /// <summary>
        /// Returns the passed-in result unchanged when the schema is not registered in the session
        /// or the element has no entity for it. An entity whose Schema is null means the element
        /// holds nothing under that schema. Any exception, including JSON that does not fit T, is
        /// only traced and also yields the passed-in result.
        /// </summary>
        private T GetElementConfiguration<T>(Guid schemaId, Element element, T result)
        {

            try
            {
                var schema = Schema.Lookup(schemaId);
                if (schema != null)
                {
                    var entity = element.GetEntity(Schema.Lookup(schemaId));

                    if (entity.Schema != null)
                    {
                        var field = entity.Schema.GetField(FieldId);

                        var retrievedData = entity.Get<string>(field);
                        result = JsonConvert.DeserializeObject<T>(retrievedData);
                    }
                }
            }
            catch (Exception exception)
            {
                Trace.Write("Saved Schema not found " + exception.Message);
            }

            return result;
        }

        /// <summary>
        /// True only when GetModelUpdatesStatus reports ProjectInformation as CurrentWithCentral;
        /// any other status triggers a sync in the callers.
        /// </summary>
        private bool IsProjectInformationCurrentWithCentral(Document document)
        {
            var workset = GetProjectInformationWorkset(document);

            var status = WorksharingUtils.GetModelUpdatesStatus(document, document.ProjectInformation.Id);
            return status == ModelUpdatesStatus.CurrentWithCentral;

        }

        /// <summary>
        /// The store is looked up before any transaction opens. The factory then runs inside the
        /// transaction, creating the store only when the lookup found none. The lambda captures
        /// dataStoreName after the prefix was added, so a new store gets the prefixed name.
        /// </summary>
        public void SaveConfiguration(Document document, object data, Guid schemaId, string schemaName, string dataStoreName)
        {

            var filter = new ExtensibleStorageFilter(schemaId);

            dataStoreName = DataStorePrefix + dataStoreName;

            var dataStorage = new FilteredElementCollector(document)
                   .OfClass(typeof(DataStorage))
                   .WherePasses(filter).SingleOrDefault(e => dataStoreName.Equals(e.Name)) as DataStorage;

            SaveElementConfiguration(document, data, schemaId, schemaName, dataStorage, () => CreateDataStorage(document, dataStoreName, dataStorage));
        }

        /// <summary>
        /// Hands back the existing store, or creates and names one; creation changes the document,
        /// so this must run inside an open transaction.
        /// </summary>
        private static Element CreateDataStorage(Document document, string dataStoreName, DataStorage dataStorage)
        {
            if (dataStorage == null)
            {
                dataStorage = DataStorage.Create(document);
                dataStorage.Name = dataStoreName;
            }
            return dataStorage;
        }

        /// <summary>
        /// Writes to ProjectInformation. In workshared documents it expects a standard workset
        /// named "Project Info". It syncs first if needed, checks that workset out, and writes the
        /// entity. When the checkout returned any worksets, it syncs again with standard worksets
        /// relinquished, so others can edit project information afterward.
        /// </summary>
        public void SaveConfiguration(Document document, object data, Guid schemaId, string schemaName)
        {
            ICollection<WorksetId> checkedOut = null;

            var workset = GetProjectInformationWorkset(document);

            if (document.IsWorkshared)
            {

                if (!IsProjectInformationCurrentWithCentral(document))
                {
                    SyncWithCentral(document);
                }

                checkedOut = WorksharingUtils.CheckoutWorksets(document,
                    new List<WorksetId>() { workset.Id});
            }
           
            SaveElementConfiguration(document, data, schemaId, schemaName, document.ProjectInformation);

            if ((document.IsWorkshared) && (checkedOut != null) && (checkedOut.Any()))
            {

                var syncOpts = new SynchronizeWithCentralOptions();
                var relinquishOpts = new RelinquishOptions(false);
                relinquishOpts.StandardWorksets = true;

                syncOpts.SetRelinquishOptions(relinquishOpts);

                SyncWithCentral(document, syncOpts);
            }

        }

        /// <summary>
        /// Opens its own transaction, and Revit does not allow a second Transaction to start while
        /// one is open, so callers must not hold one. When a factory is given, the element it
        /// returns replaces the element argument. The data is serialized, written to the field, and
        /// the entity is set back on the element before commit.
        /// </summary>
        private void SaveElementConfiguration(Document document, object data, Guid schemaId, string schemaName, Element element, Func<Element> elementTransactionAction = null)
        {

            using (var transaction = new Transaction(document))
            {
                transaction.Start("Update storing document configuration");

                if (elementTransactionAction != null)
                {
                    element = elementTransactionAction();
                }

                var stringAsJson = JsonConvert.SerializeObject(data);

                var entity = GetCreateStringEntity(element, schemaId, schemaName);

                var field = entity.Schema.GetField(FieldId);

                entity.Set<String>(field, stringAsJson);
                element.SetEntity(entity);

                transaction.Commit();

            }

           
        }

        /// <summary>
        /// RelinquishOptions(false) relinquishes nothing, so anything checked out stays owned after
        /// this sync.
        /// </summary>
        private void SyncWithCentral(Document document)
        {
            var syncOpts = new SynchronizeWithCentralOptions();
            var relinquishOpts = new RelinquishOptions(false);
  
            syncOpts.SetRelinquishOptions(relinquishOpts);

            SyncWithCentral(document, syncOpts);
        }

        /// <summary>
        /// Forces saving the local file before and after synchronizing. The lock callback says not
        /// to wait when central is locked. Any failure is shown in a task dialog and swallowed, so
        /// callers carry on as if the sync happened.
        /// </summary>
        private void SyncWithCentral(Document document, SynchronizeWithCentralOptions syncOpts)
        {
            syncOpts.SaveLocalBefore = true;
            syncOpts.SaveLocalAfter = true;
            var transactOpts = new TransactWithCentralOptions();

            var synchLockCallback = new SynchLockCallback();
            transactOpts.SetLockCallback(synchLockCallback);
         
            try
            {
                document.SynchronizeWithCentral(transactOpts, syncOpts);
            }
            catch (Exception e)
            {
                TaskDialog.Show("Synchronize Failed", e.Message);
            }
        }

        /// <summary>
        /// Reuses the element's entity for the schema, or starts an empty one if the element has
        /// none. When the schema is not registered yet, it builds one with public read access, the
        /// given name and a single string field, then returns an empty entity of it.
        /// </summary>
        private Entity GetCreateStringEntity(Element element, Guid schemaId, string schemaName)
        {
            var schema = Schema.Lookup(schemaId);
            Entity entity;

            if (schema != null)
            {
                entity = element.GetEntity(schema);

                if (entity.Schema == null)
                    entity = new Entity(schema);
               
                return entity;
            }
            else
            {
                var schemaBuilder = new SchemaBuilder(schemaId );

                schemaBuilder.SetReadAccessLevel(AccessLevel.Public); // allow anyone to read the object

                // required: set the schema name
                schemaBuilder.SetSchemaName(schemaName);

                // create a simple field to contain a string
                var field = schemaBuilder.AddSimpleField(FieldId, typeof(String));

                var localSchema = schemaBuilder.Finish();

                entity = new Entity(localSchema);
                return entity;

            }
        }


        /// <summary>
        /// Only standard worksets are searched, matched exactly on the name "Project Info". The
        /// result is null when none matches, and SingleOrDefault throws if several do.
        /// </summary>
        private static Workset GetProjectInformationWorkset(Document document)
        {
            FilteredWorksetCollector coll = new FilteredWorksetCollector(document);
            coll.OfKind(WorksetKind.StandardWorkset);

            var worksets = coll.ToWorksets().ToList();

            var workset = worksets.SingleOrDefault(x => x.Name.Equals("Project Info"));

            return workset;
        }


    }

    /// <summary>
    /// Tells Revit not to wait for the central model's lock during synchronization.
    /// </summary>
    internal class SynchLockCallback : ICentralLockedCallback
    {
        public bool ShouldWaitForLockAvailability()
        {
            return false;
        }
    }
}
