// Stand-in for a MongoDB server, which can't be had here: it speaks the wire protocol that MongoDB.Driver 2.30 uses
// on 127.0.0.1 (OP_QUERY for the handshake, OP_MSG after it) and keeps the documents in memory, in insertion order.
// It answers hello, find (equality filters, limit), insert, update (replacement, upsert), delete and the driver's
// housekeeping commands. Usage: MongoStandIn <port> [<seed.json> <database>]; the seed file maps collection names
// to arrays of documents.
using System.Net;
using System.Net.Sockets;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;

var collections = new Dictionary<string, List<BsonDocument>>();

List<BsonDocument> Collection(string ns)
{
    if (!collections.TryGetValue(ns, out var documents))
        collections[ns] = documents = new List<BsonDocument>();
    return documents;
}

if (args.Length > 2)
{
    var seed = BsonDocument.Parse(File.ReadAllText(args[1]));
    foreach (var element in seed)
        foreach (BsonDocument document in element.Value.AsBsonArray)
        {
            if (!document.Contains("_id"))
                document.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
            Collection(args[2] + "." + element.Name).Add(document);
        }
}

bool Matches(BsonDocument document, BsonDocument filter) =>
    filter.All(f => document.TryGetValue(f.Name, out var value) && value.Equals(f.Value));

BsonDocument Run(BsonDocument command, List<BsonDocument> payload)
{
    var name = command.GetElement(0).Name;
    var ns = command.GetValue("$db", "admin").AsString + "." + command[0];
    // A write's documents come in a payload section, or inline in the command.
    List<BsonDocument> Batch(string field) =>
        payload.Count > 0 ? payload : command[field].AsBsonArray.Select(d => d.AsBsonDocument).ToList();
    switch (name)
    {
        case "hello":
        case "isMaster":
        case "ismaster":
            return new BsonDocument
            {
                { "helloOk", true }, { "ismaster", true }, { "isWritablePrimary", true },
                { "maxBsonObjectSize", 16 * 1024 * 1024 }, { "maxMessageSizeBytes", 48000000 },
                { "maxWriteBatchSize", 100000 }, { "localTime", DateTime.UtcNow },
                { "minWireVersion", 0 }, { "maxWireVersion", 17 }, { "ok", 1 }
            };
        case "find":
        {
            var filter = command.GetValue("filter", new BsonDocument()).AsBsonDocument;
            var found = Collection(ns).Where(d => Matches(d, filter));
            var limit = command.GetValue("limit", 0).ToInt32();
            if (limit > 0)
                found = found.Take(limit);
            return new BsonDocument
            {
                { "cursor", new BsonDocument { { "firstBatch", new BsonArray(found) }, { "id", 0L }, { "ns", ns } } },
                { "ok", 1 }
            };
        }
        case "insert":
        {
            var documents = Batch("documents");
            Collection(ns).AddRange(documents);
            return new BsonDocument { { "n", documents.Count }, { "ok", 1 } };
        }
        case "update":
        {
            var updates = Batch("updates");
            var documents = Collection(ns);
            int matched = 0;
            var upserted = new BsonArray();
            for (var i = 0; i < updates.Count; i++)
            {
                var filter = updates[i]["q"].AsBsonDocument;
                var replacement = updates[i]["u"].AsBsonDocument;
                var index = documents.FindIndex(d => Matches(d, filter));
                if (index >= 0)
                {
                    replacement.Set("_id", documents[index]["_id"]);
                    documents[index] = replacement;
                    matched++;
                }
                else if (updates[i].GetValue("upsert", false).ToBoolean())
                {
                    if (!replacement.Contains("_id"))
                        replacement.InsertAt(0, new BsonElement("_id", filter.GetValue("_id", ObjectId.GenerateNewId())));
                    documents.Add(replacement);
                    upserted.Add(new BsonDocument { { "index", i }, { "_id", replacement["_id"] } });
                }
            }
            var result = new BsonDocument { { "n", matched + upserted.Count }, { "nModified", matched }, { "ok", 1 } };
            if (upserted.Count > 0)
                result.Add("upserted", upserted);
            return result;
        }
        case "delete":
        {
            var deletes = Batch("deletes");
            var documents = Collection(ns);
            int removed = 0;
            foreach (var delete in deletes)
            {
                var filter = delete["q"].AsBsonDocument;
                if (delete.GetValue("limit", 0).ToInt32() == 1)
                {
                    var index = documents.FindIndex(d => Matches(d, filter));
                    if (index >= 0)
                    {
                        documents.RemoveAt(index);
                        removed++;
                    }
                }
                else
                    removed += documents.RemoveAll(d => Matches(d, filter));
            }
            return new BsonDocument { { "n", removed }, { "ok", 1 } };
        }
        case "ping":
        case "buildInfo":
        case "buildinfo":
        case "endSessions":
        case "killCursors":
        case "getLastError":
            return new BsonDocument { { "version", "6.0.0" }, { "ok", 1 } };
        default:
            return new BsonDocument { { "ok", 0 }, { "errmsg", "no such command: " + name }, { "code", 59 } };
    }
}

BsonDocument ReadDocument(BinaryReader reader)
{
    var length = reader.ReadInt32();
    var bytes = new byte[length];
    BitConverter.GetBytes(length).CopyTo(bytes, 0);
    reader.Read(bytes, 4, length - 4);
    return BsonSerializer.Deserialize<BsonDocument>(bytes);
}

string ReadCString(BinaryReader reader)
{
    var bytes = new List<byte>();
    for (var b = reader.ReadByte(); b != 0; b = reader.ReadByte())
        bytes.Add(b);
    return System.Text.Encoding.UTF8.GetString(bytes.ToArray());
}

void Serve(TcpClient client)
{
    using (client)
    using (var stream = client.GetStream())
    {
        var reader = new BinaryReader(stream);
        var writer = new BinaryWriter(stream);
        while (true)
        {
            int length, requestId, opCode;
            try
            {
                length = reader.ReadInt32();
            }
            catch (EndOfStreamException)
            {
                return;
            }
            requestId = reader.ReadInt32();
            reader.ReadInt32();
            opCode = reader.ReadInt32();
            var body = new BinaryReader(new MemoryStream(reader.ReadBytes(length - 16)));
            var reply = new MemoryStream();
            var replyWriter = new BinaryWriter(reply);
            BsonDocument result;
            if (opCode == 2004) // OP_QUERY, only for the handshake
            {
                body.ReadInt32();
                var ns = ReadCString(body);
                body.ReadInt64();
                var query = ReadDocument(body);
                if (query.Contains("$query"))
                    query = query["$query"].AsBsonDocument;
                query.Set("$db", ns.Substring(0, ns.IndexOf('.')));
                lock (collections)
                    result = Run(query, new List<BsonDocument>());
                replyWriter.Write(0);
                replyWriter.Write(0L);
                replyWriter.Write(0);
                replyWriter.Write(1);
                replyWriter.Write(result.ToBson());
                opCode = 1; // OP_REPLY
            }
            else if (opCode == 2013) // OP_MSG
            {
                var flags = body.ReadUInt32();
                var end = body.BaseStream.Length - ((flags & 1) != 0 ? 4 : 0);
                BsonDocument command = null;
                var payload = new List<BsonDocument>();
                while (body.BaseStream.Position < end)
                {
                    if (body.ReadByte() == 0)
                        command = ReadDocument(body);
                    else
                    {
                        var sectionEnd = body.BaseStream.Position + body.ReadInt32();
                        ReadCString(body);
                        while (body.BaseStream.Position < sectionEnd)
                            payload.Add(ReadDocument(body));
                    }
                }
                lock (collections)
                    result = Run(command, payload);
                replyWriter.Write(0);
                replyWriter.Write((byte)0);
                replyWriter.Write(result.ToBson());
            }
            else
                return;
            writer.Write(16 + (int)reply.Length);
            writer.Write(requestId);
            writer.Write(requestId);
            writer.Write(opCode);
            writer.Write(reply.ToArray());
            writer.Flush();
        }
    }
}

var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
Console.WriteLine("MongoDB stand-in listening on 127.0.0.1:" + args[0]);
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => Serve(client)) { IsBackground = true }.Start();
}
