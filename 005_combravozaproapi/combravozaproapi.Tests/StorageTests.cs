using System;
using System.IO;
using NUnit.Framework;

namespace com.bravoza.pro.api.Tests
{
    /// <summary>
    /// Every test runs once over tcp and once over ws.
    /// </summary>
    [TestFixture("tcp")]
    [TestFixture("ws")]
    class StorageTests : JobServerTest
    {
        public StorageTests(string scheme) : base(scheme)
        {
        }

        private string m_Folder;

        [SetUp]
        public void makeFolder()
        {
            m_Folder = Path.Combine(Path.GetTempPath(), "proserver-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_Folder);
        }

        [TearDown]
        public void removeFolder()
        {
            Directory.Delete(m_Folder, true);
        }

        private string localFile(string name, int size)
        {
            byte[] content = new byte[size];
            // Seeding with the size gives the same bytes on every run.
            new Random(size).NextBytes(content);
            string path = Path.Combine(m_Folder, name);
            File.WriteAllBytes(path, content);
            return path;
        }

        [Test]
        public void testUploadDownloadAndDelete()
        {
            // Larger than the socket buffers and the 1 MiB chunk in which the client downloads.
            string large = localFile("large.bin", 8 * 1024 * 1024 + 4321);
            // The extra 4321 bytes leave a last chunk shorter than 1 MiB.
            m_Connection.uploadLocalFileToStorage(large, "projects/demo/input/large.bin");
            string back = Path.Combine(m_Folder, "back.bin");
            m_Connection.downloadStorageFileToLocalFile("projects/demo/input/large.bin", back);
            CollectionAssert.AreEqual(File.ReadAllBytes(large), File.ReadAllBytes(back));

            string small = localFile("small.bin", 10);
            // The smaller upload overwrites the large one. The download must be exactly the 10
            // bytes, with nothing left over from the earlier file.
            m_Connection.uploadLocalFileToStorage(small, "projects/demo/input/large.bin");
            m_Connection.downloadStorageFileToLocalFile("projects/demo/input/large.bin", back);
            CollectionAssert.AreEqual(File.ReadAllBytes(small), File.ReadAllBytes(back));

            m_Connection.deleteFileFromStorage("projects/demo/input/large.bin");
            // Once the file is deleted, a download of it throws.
            Assert.Throws<RuntimeException>(() => m_Connection.downloadStorageFileToLocalFile("projects/demo/input/large.bin", back));
        }
    }
}
