using System.Collections.Generic;
using System.Configuration;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;

namespace DataMongo
{
    /// <summary>
    /// One MongoDB collection, named by the caller; the connection string "MongoDB" in Web.config names the server and database.
    /// </summary>
    public class RepositoryBaseMongo
    {
        private static readonly MongoUrl Url = new MongoUrl(ConfigurationManager.ConnectionStrings["MongoDB"].ConnectionString);
        private static readonly IMongoDatabase Database = new MongoClient(Url).GetDatabase(Url.DatabaseName);

        private readonly string _collectionName;

        public RepositoryBaseMongo(string collectionName)
        {
            _collectionName = collectionName;
        }

        private IMongoCollection<T> Collection<T>()
        {
            return Database.GetCollection<T>(_collectionName);
        }

        private static BsonDocument IdFilter(object id)
        {
            return new BsonDocument("_id", BsonValue.Create(id));
        }

        public IEnumerable<T> GetAll<T>()
        {
            return Collection<T>().Find(new BsonDocument()).ToList();
        }

        public T Find<T>(object id)
        {
            return Collection<T>().Find(IdFilter(id)).FirstOrDefault();
        }

        public void InsertOrUpdate<T>(T entity)
        {
            var idMap = BsonClassMap.LookupClassMap(typeof(T)).IdMemberMap;
            var id = idMap.Getter(entity);
            if (idMap.IdGenerator != null && idMap.IdGenerator.IsEmpty(id))
                Collection<T>().InsertOne(entity);
            else
                Collection<T>().ReplaceOne(IdFilter(id), entity, new ReplaceOptions { IsUpsert = true });
        }

        public void Delete<T>(ObjectId id)
        {
            Collection<T>().DeleteOne(IdFilter(id));
        }

        public void Delete<T>(T entity)
        {
            Delete<T>((ObjectId)BsonClassMap.LookupClassMap(typeof(T)).IdMemberMap.Getter(entity));
        }
    }
}
