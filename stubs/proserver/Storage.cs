// Stand-in for the job server (not the server itself): the storage service, buckets and the
// versions of stored objects kept in memory. An upload is pulled from the client's file
// retriever; a download is served by a retriever of the stand-in's own.
using System;
using System.Collections.Generic;
using System.IO;
using armi4net;
using proarmiapi.Api;

namespace JobServerStandIn
{
    internal class StorageService : StorageServiceSkeleton
    {
        private const int Chunk = 1024 * 1024;

        private class StoredObject
        {
            internal ObjectInfo Info;
            internal List<string> Versions = new List<string>();
        }

        private readonly Dictionary<string, BucketInfo> m_Buckets = new Dictionary<string, BucketInfo>();
        private readonly Dictionary<string, StoredObject> m_Objects = new Dictionary<string, StoredObject>();
        private readonly Dictionary<string, byte[]> m_Versions = new Dictionary<string, byte[]>();

        private static string key(string[] path, string label)
        {
            return string.Join("/", path) + "/" + label;
        }

        private StoredObject find(string[] path, string label)
        {
            StoredObject stored;
            if (!m_Objects.TryGetValue(key(path, label), out stored))
            {
                throw new UserException(1, "No object '" + key(path, label) + "' in storage.");
            }
            return stored;
        }

        public override BucketInfo GetBucketInfo(string ticket, string[] path, string label)
        {
            lock (this)
            {
                BucketInfo bucket;
                // A bucket that does not exist is answered with an empty id.
                return m_Buckets.TryGetValue(key(path, label), out bucket) ? bucket : new BucketInfo { label = label, path = path };
            }
        }

        public override string CreateBucket(string ticket, string[] path, string label)
        {
            lock (this)
            {
                if (!bucketExists(path))
                {
                    throw new UserException(1, "No bucket '" + string.Join("/", path) + "' in storage.");
                }
                BucketInfo bucket = new BucketInfo { id = Jobs.newId(), label = label, path = path, createDate = Jobs.isoTime(DateTime.Now) };
                m_Buckets[key(path, label)] = bucket;
                return bucket.id;
            }
        }

        public override ObjectInfo GetObjectInfo(string ticket, string[] path, string label)
        {
            lock (this)
            {
                return find(path, label).Info;
            }
        }

        private bool bucketExists(string[] path)
        {
            return path.Length == 0 || m_Buckets.ContainsKey(key(path[..^1], path[^1]));
        }

        public override string PutObjectVersion(string ticket, string[] path, string label, string fileName, IFileRetriever retriever)
        {
            lock (this)
            {
                if (!bucketExists(path))
                {
                    throw new UserException(1, "No bucket '" + string.Join("/", path) + "' in storage.");
                }
            }
            MemoryStream content = new MemoryStream();
            byte[] chunk;
            // The client's retriever answers an empty chunk at the end of the file.
            while ((chunk = retriever.GetBytes((int)content.Length, Chunk)).Length > 0)
            {
                content.Write(chunk, 0, chunk.Length);
            }
            lock (this)
            {
                StoredObject stored;
                if (!m_Objects.TryGetValue(key(path, label), out stored))
                {
                    stored = new StoredObject { Info = new ObjectInfo { id = Jobs.newId(), label = label, path = path, type = "file" } };
                    m_Objects[key(path, label)] = stored;
                }
                string version = Jobs.newId();
                m_Versions[version] = content.ToArray();
                stored.Versions.Add(version);
                stored.Info.fileName = fileName;
                stored.Info.versions = stored.Versions.Count;
                stored.Info.lastVersionID = version;
                return version;
            }
        }

        public override IFileRetriever GetObjectVersion(string ticket, string id)
        {
            byte[] content;
            lock (this)
            {
                if (!m_Versions.TryGetValue(id, out content))
                {
                    throw new UserException(1, "No object version '" + id + "' in storage.");
                }
            }
            StoredFile file = new StoredFile(id, content);
            getCore().activate(file);
            return file;
        }

        public override int DeleteObjectAllVersions(string ticket, string[] path, string label)
        {
            lock (this)
            {
                StoredObject stored = find(path, label);
                m_Objects.Remove(key(path, label));
                foreach (string version in stored.Versions)
                {
                    m_Versions.Remove(version);
                }
                return 0;
            }
        }

        /// <summary>One stored version, read by the client in chunks.</summary>
        private class StoredFile : FileRetrieverSkeleton
        {
            private readonly string m_Name;
            private readonly byte[] m_Content;

            internal StoredFile(string name, byte[] content)
            {
                m_Name = name;
                m_Content = content;
            }

            public override int GetSize()
            {
                return m_Content.Length;
            }

            public override string GetName()
            {
                return m_Name;
            }

            public override string GetLocalFilePath()
            {
                return "";
            }

            public override byte[] GetBytes(int offset, int size)
            {
                int count = Math.Max(0, Math.Min(size, m_Content.Length - offset));
                byte[] bytes = new byte[count];
                Array.Copy(m_Content, offset, bytes, 0, count);
                return bytes;
            }

            public override int TransferComplete(int status)
            {
                deactivate();
                return status;
            }
        }
    }
}
