// Stand-in for a MongoDB server, for the tests and the example: no MongoDB server can be had here.
// It keeps documents in memory per database and collection and answers the few wire messages
// and commands that the driver sends for this library: the handshake, find, insert, update
// (whole replacement, upsert) and delete; every other command answers ok.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace Stubs.MongoServer
{
    /// <summary>
    /// Serves MongoDB wire messages on loopback TCP from a dictionary keyed by
    /// "database.collection", with one task per connection and every command run under a lock on
    /// that dictionary. Unlike a MongoDB server, it keeps nothing once the process ends, and its
    /// handshake reply reports fixed limits rather than measured ones.
    /// </summary>
    public class InMemoryMongoServer
    {
        private const int OpReply = 1;
        private const int OpQuery = 2004;
        private const int OpMsg = 2013;

        private readonly TcpListener listener;
        private readonly Dictionary<string, List<BsonDocument>> collections = new Dictionary<string, List<BsonDocument>>();

        public InMemoryMongoServer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client));
                }
            });
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var reader = new BinaryReader(stream);
                var writer = new BinaryWriter(stream);
                try
                {
                    while (true)
                    {
                        var length = reader.ReadInt32();
                        var requestId = reader.ReadInt32();
                        reader.ReadInt32();
                        var opCode = reader.ReadInt32();
                        var body = new BinaryReader(new MemoryStream(reader.ReadBytes(length - 16)));
                        if (opCode == OpQuery)
                        {
                            body.ReadInt32();
                            ReadCString(body);
                            body.ReadInt64();
                            var reply = Execute(ReadDocument(body), "admin");
                            Send(writer, requestId, OpReply, w =>
                            {
                                w.Write(0);
                                w.Write(0L);
                                w.Write(0);
                                w.Write(1);
                                w.Write(reply.ToBson());
                            });
                        }
                        else if (opCode == OpMsg)
                        {
                            var reply = Execute(ReadMessage(body, length - 16), null);
                            Send(writer, requestId, OpMsg, w =>
                            {
                                w.Write(0);
                                w.Write((byte)0);
                                w.Write(reply.ToBson());
                            });
                        }
                    }
                }
                catch (EndOfStreamException)
                {
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// The command of an OP_MSG: its kind 0 section, with the documents of each kind 1 section
        /// put in it under that section's name.
        /// </summary>
        private static BsonDocument ReadMessage(BinaryReader body, int length)
        {
            var flags = body.ReadInt32();
            var end = length - ((flags & 1) != 0 ? 4 : 0);
            var command = new BsonDocument();
            var sequences = new List<BsonElement>();
            while (body.BaseStream.Position < end)
            {
                if (body.ReadByte() == 0)
                {
                    command = ReadDocument(body);
                    continue;
                }

                var sectionEnd = body.BaseStream.Position + body.ReadInt32();
                var name = ReadCString(body);
                var documents = new BsonArray();
                while (body.BaseStream.Position < sectionEnd)
                {
                    documents.Add(ReadDocument(body));
                }

                sequences.Add(new BsonElement(name, documents));
            }

            foreach (var sequence in sequences)
            {
                command[sequence.Name] = sequence.Value;
            }

            return command;
        }

        private BsonDocument Execute(BsonDocument command, string database)
        {
            var name = command.GetElement(0).Name;
            var namespaceName = $"{command.GetValue("$db", database)}.{command[0]}";
            lock (collections)
            {
                switch (name)
                {
                    case "hello":
                    case "isMaster":
                    case "ismaster":
                        return new BsonDocument
                        {
                            { "ismaster", true },
                            { "isWritablePrimary", true },
                            { "helloOk", true },
                            { "minWireVersion", 0 },
                            { "maxWireVersion", 21 },
                            { "maxBsonObjectSize", 16 * 1024 * 1024 },
                            { "maxMessageSizeBytes", 48000000 },
                            { "maxWriteBatchSize", 100000 },
                            { "localTime", DateTime.UtcNow },
                            { "ok", 1.0 }
                        };
                    case "find":
                        // Here sort, skip and projection are ignored and every match goes back in
                        // firstBatch with cursor id 0. A MongoDB server applies those options and
                        // caps the first batch, 101 documents by default, leaving the rest behind
                        // a live cursor.
                        var limit = Math.Abs(command.GetValue("limit", 0).ToInt32());
                        var found = Matches(namespaceName, command.GetValue("filter", new BsonDocument()).AsBsonDocument);
                        return new BsonDocument
                        {
                            { "cursor", new BsonDocument
                                {
                                    { "firstBatch", new BsonArray(limit > 0 ? found.Take(limit) : found) },
                                    { "id", 0L },
                                    { "ns", namespaceName }
                                }
                            },
                            { "ok", 1.0 }
                        };
                    case "insert":
                        foreach (BsonDocument document in command["documents"].AsBsonArray)
                        {
                            // No duplicate _id check is made, so a second insert with an existing
                            // _id adds another document. MongoDB rejects it with a duplicate key
                            // write error.
                            Insert(namespaceName, document);
                        }

                        return new BsonDocument { { "n", command["documents"].AsBsonArray.Count }, { "ok", 1.0 } };
                    case "update":
                        return Update(namespaceName, command["updates"].AsBsonArray);
                    case "delete":
                        var deleted = 0;
                        foreach (BsonDocument delete in command["deletes"].AsBsonArray)
                        {
                            var matches = Matches(namespaceName, delete["q"].AsBsonDocument).ToList();
                            foreach (var document in delete.GetValue("limit", 0).ToInt32() == 1 ? matches.Take(1) : matches)
                            {
                                Collection(namespaceName).Remove(document);
                                deleted++;
                            }
                        }

                        return new BsonDocument { { "n", deleted }, { "ok", 1.0 } };
                    default:
                        return new BsonDocument("ok", 1.0);
                }
            }
        }

        /// <summary>
        /// Replaces the first match of each update whole, keeping its _id, or inserts the
        /// replacement when there is no match and upsert is set.
        /// </summary>
        private BsonDocument Update(string namespaceName, BsonArray updates)
        {
            int matched = 0, modified = 0;
            var upserted = new BsonArray();
            for (var index = 0; index < updates.Count; index++)
            {
                var update = updates[index].AsBsonDocument;
                var query = update["q"].AsBsonDocument;
                var replacement = update["u"].AsBsonDocument.DeepClone().AsBsonDocument;
                var current = Matches(namespaceName, query).FirstOrDefault();
                if (current != null)
                {
                    replacement.Set("_id", current["_id"]);
                    var collection = Collection(namespaceName);
                    collection[collection.IndexOf(current)] = replacement;
                    matched++;
                    // The replacement counts as modified even when it equals the stored document.
                    // MongoDB reports nModified 0 for a replacement that changes nothing.
                    modified++;
                }
                else if (update.GetValue("upsert", false).ToBoolean())
                {
                    if (!replacement.Contains("_id"))
                    {
                        replacement.Set("_id", query.GetValue("_id", ObjectId.GenerateNewId()));
                    }

                    Insert(namespaceName, replacement);
                    upserted.Add(new BsonDocument { { "index", index }, { "_id", replacement["_id"] } });
                    matched++;
                }
            }

            var reply = new BsonDocument { { "n", matched }, { "nModified", modified } };
            if (upserted.Count > 0)
            {
                reply.Add("upserted", upserted);
            }

            reply.Add("ok", 1.0);
            return reply;
        }

        private void Insert(string namespaceName, BsonDocument document)
        {
            if (!document.Contains("_id"))
            {
                document.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
            }

            Collection(namespaceName).Add(document);
        }

        /// <summary>
        /// The documents whose top-level fields equal every field of the filter.
        /// </summary>
        private IEnumerable<BsonDocument> Matches(string namespaceName, BsonDocument filter)
        {
            return Collection(namespaceName).Where(document => filter.All(field => document.TryGetValue(field.Name, out var value) && value.Equals(field.Value)));
        }

        private List<BsonDocument> Collection(string namespaceName)
        {
            if (!collections.TryGetValue(namespaceName, out var collection))
            {
                collection = new List<BsonDocument>();
                collections.Add(namespaceName, collection);
            }

            return collection;
        }

        private static void Send(BinaryWriter writer, int responseTo, int opCode, Action<BinaryWriter> writeBody)
        {
            var message = new MemoryStream();
            var messageWriter = new BinaryWriter(message);
            messageWriter.Write(new byte[12]);
            messageWriter.Write(opCode);
            writeBody(messageWriter);
            messageWriter.Seek(0, SeekOrigin.Begin);
            messageWriter.Write((int)message.Length);
            messageWriter.Write(0);
            messageWriter.Write(responseTo);
            writer.Write(message.ToArray());
            writer.Flush();
        }

        private static BsonDocument ReadDocument(BinaryReader reader)
        {
            var length = reader.ReadInt32();
            reader.BaseStream.Position -= 4;
            return BsonSerializer.Deserialize<BsonDocument>(reader.ReadBytes(length));
        }

        private static string ReadCString(BinaryReader reader)
        {
            var bytes = new List<byte>();
            for (var b = reader.ReadByte(); b != 0; b = reader.ReadByte())
            {
                bytes.Add(b);
            }

            return Encoding.UTF8.GetString(bytes.ToArray());
        }
    }
}
