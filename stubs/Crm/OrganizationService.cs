// Stand-in for the CRM server's organization service: records kept in memory for one run.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace Crm
{
    /// <summary>
    /// An in-memory organization service: Create, Retrieve, and RetrieveMultiple for a QueryByAttribute
    /// with equality on each attribute; every other member throws NotSupportedException. It is its own
    /// factory, so every user gets the same store.
    /// </summary>
    public class OrganizationService : IOrganizationService, IOrganizationServiceFactory
    {
        private readonly List<Entity> records = new List<Entity>();

        /// <summary>
        /// Stores a copy of the entity under its id, or a new one, with the primary key attribute set.
        /// </summary>
        public Guid Create(Entity entity)
        {
            var record = new Entity(entity.LogicalName, entity.Id == Guid.Empty ? Guid.NewGuid() : entity.Id);
            foreach (var attribute in entity.Attributes)
            {
                record[attribute.Key] = attribute.Value;
            }
            record[entity.LogicalName + "id"] = record.Id;
            records.Add(record);
            return record.Id;
        }

        /// <summary>
        /// The record with its columns of the column set; a missing record throws as the server does.
        /// </summary>
        public Entity Retrieve(string entityName, Guid id, ColumnSet columnSet)
        {
            var record = records.FirstOrDefault(r => r.LogicalName == entityName && r.Id == id);
            if (record == null)
            {
                throw new InvalidOperationException(entityName + " With Id = " + id + " Does Not Exist");
            }
            return Columns(record, columnSet);
        }

        /// <summary>
        /// The records of the query's entity whose attributes equal all the query's values.
        /// </summary>
        public EntityCollection RetrieveMultiple(QueryBase query)
        {
            var byAttribute = query as QueryByAttribute;
            if (byAttribute == null)
            {
                throw new NotSupportedException("Only QueryByAttribute is supported.");
            }
            var found = records.Where(r => r.LogicalName == byAttribute.EntityName
                && byAttribute.Attributes.Select((name, i) => r.Contains(name) && Equals(r[name], byAttribute.Values[i])).All(match => match));
            return new EntityCollection(found.Select(r => Columns(r, byAttribute.ColumnSet)).ToList()) { EntityName = byAttribute.EntityName };
        }

        public IOrganizationService CreateOrganizationService(Guid? userId)
        {
            return this;
        }

        public void Update(Entity entity) => throw new NotSupportedException();

        public void Delete(string entityName, Guid id) => throw new NotSupportedException();

        public OrganizationResponse Execute(OrganizationRequest request) => throw new NotSupportedException();

        public void Associate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities) => throw new NotSupportedException();

        public void Disassociate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities) => throw new NotSupportedException();

        private static Entity Columns(Entity record, ColumnSet columnSet)
        {
            var copy = new Entity(record.LogicalName, record.Id);
            foreach (var attribute in record.Attributes.Where(a => columnSet.AllColumns || columnSet.Columns.Contains(a.Key)))
            {
                copy[attribute.Key] = attribute.Value;
            }
            return copy;
        }
    }
}
