/*
 * Exercises WinApiFile on files in a fresh temporary directory per test. The tests cover opening,
 * block-cached reads and how they move the file pointer, writing and truncating, the Size limit on
 * device-prefixed paths, and closing. Pattern fills each file so a misplaced read shows up as
 * wrong bytes.
 */
using System;
using System.IO;
using System.Linq;
using PInvoke;
using Xunit;

namespace SyveNor.Tests
{
    public class WinApiFileTests : IDisposable
    {
        readonly string m_dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose()
        {
            // xUnit creates a new instance for each test and disposes it afterwards, so every test
            // gets and removes its own directory.
            Directory.Delete(m_dir, true);
        }

        string MakeFile(int length)
        {
            string path = Path.Combine(m_dir, Guid.NewGuid().ToString());
            File.WriteAllBytes(path, Pattern(length));
            return path;
        }

        static byte[] Pattern(int length)
        {
            // The period of 251 divides none of 512, 4096 or 8192, so a read shifted by one of
            // these sizes returns different bytes.
            return Enumerable.Range(0, length).Select(i => (byte)(i % 251)).ToArray();
        }

        [Fact]
        public void OpensThroughEachConstructor()
        {
            string path = MakeFile(100);
            using (var file = new WinApiFile(path, EFileAccess.GenericRead))
                Assert.Equal(100, file.FileLength);
            using (var file = new WinApiFile(Path.Combine(m_dir, "new"), EFileAccess.GenericRead | EFileAccess.GenericWrite, FileMode.CreateNew))
                Assert.True(file.IsOpen);
            Assert.True(File.Exists(Path.Combine(m_dir, "new")));

            // A blank name counts as missing and gives ArgumentNullException, while a path that
            // does not exist gives FileNotFoundException.
            Assert.Throws<ArgumentNullException>(() => new WinApiFile("  ", EFileAccess.GenericRead));
            Assert.Throws<FileNotFoundException>(() => new WinApiFile(Path.Combine(m_dir, "missing"), EFileAccess.GenericRead));
        }

        [Fact]
        public void ReadsThroughTheBlockCache()
        {
            string path = MakeFile(10000);
            byte[] expected = Pattern(10000);
            using (var file = new WinApiFile(path, EFileAccess.GenericRead))
            {
                byte[] buffer = new byte[50];
                Assert.Equal(50, file.Read(ref buffer, 100L));
                Assert.Equal(expected.Skip(100).Take(50), buffer);
                Assert.Equal(100, file.PreviousFilePointer);
                Assert.Equal(100, file.PointerOffset);
                Assert.Equal(8192 + 100, file.FilePointer);   // the OS moved on by the 8192 bytes read

                // A second read in the same block comes from the cache, not from the changed file.
                File.WriteAllBytes(path, new byte[10000]);
                Assert.Equal(50, file.Read(ref buffer, 200L));
                Assert.Equal(expected.Skip(200).Take(50), buffer);
                Assert.Equal(100, file.PreviousFilePointer);

                // A read across the block boundary goes to the file again.
                buffer = new byte[300];
                Assert.Equal(300, file.Read(ref buffer, 4000L));
                // The zeros and the PreviousFilePointer of 4000 show that this read fetched from
                // the rewritten file.
                Assert.Equal(new byte[300], buffer);
                Assert.Equal(4000, file.PreviousFilePointer);
            }

            // Without a seek, each read goes on from where the last one left the position.
            using (var file = new WinApiFile(MakeFile(10000), EFileAccess.GenericRead))
            {
                byte[] buffer = new byte[50];
                file.Read(ref buffer, 100L);
                // The read without an offset starts at the operating system position 8192 + 100 =
                // 8292, past the block, not at 150.
                Assert.Equal(50u, file.Read(ref buffer, 50u));
                Assert.Equal(expected.Skip(8292).Take(50), buffer);
                file.FilePointer = 8300;
                file.Read(ref buffer, 50u);
                // The read at 8300 fetched a block that covers 8350, so this one returns bytes
                // 8350 to 8399 from it.
                Assert.Equal(50u, file.Read(ref buffer, 50u));   // from the cache
                Assert.Equal(expected.Skip(8350).Take(50), buffer);
            }
        }

        [Fact]
        public void WritesAndSetsTheLength()
        {
            string path = Path.Combine(m_dir, "written");
            using (var file = new WinApiFile(path, EFileAccess.GenericRead | EFileAccess.GenericWrite, FileMode.Create))
            {
                Assert.Equal(6000u, file.Write(Pattern(6000), 6000));
                Assert.Equal(6000, file.FileLength);
                // Truncates from 6000 to 5000 bytes and leaves the pointer at the new end.
                file.FileLength = 5000;
                Assert.Equal(5000, file.FileLength);
                Assert.Equal(5000, file.FilePointer);
            }
            Assert.Equal(Pattern(5000), File.ReadAllBytes(path));
        }

        [Fact]
        public void DiskAndVolumeReadsStopAtSize()
        {
            string image = MakeFile(9 * 512);
            foreach (string prefix in new[] { @"\\.\", @"\\?\" })
            {
                using (var disk = new WinApiFile(prefix + image, EFileAccess.GenericRead))
                {
                    // Both prefixed forms report Size as the file's 9 * 512 = 4608 bytes.
                    Assert.Equal(9 * 512, disk.Size);
                    byte[] buffer = new byte[100];
                    disk.Read(ref buffer, 4500L);
                    Assert.Equal(Pattern(4600).Skip(4500), buffer);
                    buffer = new byte[200];
                    // From 4500, only 4608 - 4500 = 108 bytes lie before Size, and a read starting
                    // at 4608 returns 0.
                    Assert.Equal(108, disk.Read(ref buffer, 4500L));   // only the bytes before Size
                    buffer = new byte[100];
                    Assert.Equal(0, disk.Read(ref buffer, 4608L));
                }
            }
        }

        [Fact]
        public void CloseThenDispose()
        {
            var file = new WinApiFile(MakeFile(10), EFileAccess.GenericRead);
            file.Close();
            Assert.False(file.IsOpen);
            Assert.Null(file.Handle);
            // Dispose after Close, and Close after Dispose, must not throw, and the file stays
            // closed.
            file.Dispose();
            file.Close();
            Assert.False(file.IsOpen);
        }
    }
}
