/*
 * Tests for the archive reader. Each test builds an archive in memory with SampleArchive and
 * writes it to a temporary folder. It then lists the archive with BKFFile.ReadBKFFile and checks
 * the TapesSection tree, the extracted files and the events raised along the way. Parallel runs
 * are turned off because the tests share static state: GlobalData.StopProcessing,
 * TapesSection.StopSaving and the static NTBackupFileDataStream.RefreshUI event. The constructor
 * resets the flags, and Dispose closes every opened archive before deleting the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Product.BKFRepair;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BKFRecovery.Tests
{
    public class ReaderTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a folder of its own under
        /// the temp path.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "bkf-reader-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every BKFFile opened in a test goes here, so Dispose can close each one before deleting
        /// the folder that holds their files.
        /// </summary>
        private readonly List<BKFFile> opened = new List<BKFFile>();

        public ReaderTests()
        {
            Directory.CreateDirectory(dir);
            GlobalData.StopProcessing = false;
            // A test that stops an extraction leaves this static flag set, and without this reset
            // every later ExtractTo would return at once.
            TapesSection.StopSaving = false;
        }

        public void Dispose()
        {
            foreach (BKFFile bkf in opened)
                bkf.Close();
            TapesSection.StopSaving = false;
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// A seeded Random gives the same bytes for the same size and seed, so a test can compare
        /// extracted files with this content.
        /// </summary>
        internal static byte[] Content(int size, int seed)
        {
            var bytes = new byte[size];
            new Random(seed).NextBytes(bytes);
            return bytes;
        }

        // Opens the archive and subscribes what the program subscribes, then reads it (within a time limit).
        private TapesSection Read(byte[] archive, Action<BKFFile> before = null)
        {
            BKFFile bkf = Open(archive);
            before?.Invoke(bkf);
            // The read runs on a task so that a reader stuck in a loop fails the test after 60
            // seconds instead of hanging the run. Result rethrows any exception from ReadBKFFile
            // wrapped in an AggregateException.
            Task<TapesSection> read = Task.Run(() => bkf.ReadBKFFile());
            Assert.True(read.Wait(TimeSpan.FromSeconds(60)), "ReadBKFFile did not end");
            return read.Result;
        }

        /// <summary>
        /// The archive most recently opened. Extraction tests pass it to ExtractTo because the
        /// tree's StartPositions point into that file.
        /// </summary>
        private BKFFile last;

        private BKFFile Open(byte[] archive)
        {
            // The count of archives already opened goes into the name, so a test that reads
            // several archives never overwrites a file still in use.
            string path = Path.Combine(dir, "archive" + opened.Count + ".bkf");
            File.WriteAllBytes(path, archive);
            last = new BKFFile(path);
            opened.Add(last);
            last.OnProgressChange += (progress, done, total) => { };
            last.FileCountChange += (count, node) => { };
            last.RefreshUI += size => { };
            // Removing and then adding keeps exactly one NoRefresh on this static event however
            // many times Open runs. Removing a handler that is not present does nothing.
            NTBackupFileDataStream.RefreshUI -= NoRefresh;
            NTBackupFileDataStream.RefreshUI += NoRefresh;
            return last;
        }

        private static void NoRefresh() { }

        private static string[] Names(TapesSection node)
        {
            return node.Children.Select(c => c.Name).ToArray();
        }

        [Fact]
        public void Lists_sets_volumes_folders_and_files_of_an_archive_under_1_MiB()
        {
            byte[] archive = new SampleArchive().Set(1, "Nightly").Volume("C:")
                .Folder("Documents").File("a.txt", Content(300, 1)).File("b.bin", Content(5000, 2))
                .Folder("Documents\\Old").File("c.txt", Content(7, 3)).ToArray();
            Assert.True(archive.Length < 1024 * 1024);

            TapesSection tape = Read(archive);

            // The tape node takes its name from the media name that SampleArchive writes into the
            // TAPE block.
            Assert.Equal("Media created 12/10/2026 at 14:09", tape.Name);
            // Sets are listed by index from 0, not by the name given in the SSET block.
            Assert.Equal(new[] { "Set-0" }, Names(tape));
            TapesSection volume = tape.Children[0].Children.Single();
            Assert.Equal(DataSetType.Volume, volume.Type);
            Assert.Equal("C: ", volume.Name);
            // Folders are all direct children of the volume, each named by its full path, so
            // "Documents\\Old" is a sibling of "Documents", not its child.
            Assert.Equal(new[] { "Documents", "Documents\\Old" }, Names(volume));
            Assert.Equal(new[] { "a.txt", "b.bin" }, Names(volume.Children[0]));
            Assert.Equal(new ulong[] { 300, 5000 }, volume.Children[0].Children.Select(f => f.FileSize));
            Assert.Equal(DataSetType.File, volume.Children[1].Children.Single().Type);
            Assert.Equal(7UL, volume.Children[1].Children.Single().FileSize);

            // A file of small 64-bit numbers: the search for what follows it is not thrown past the next file.
            byte[] counters = new byte[8000];
            for (int i = 0; i < 1000; i++)
                BitConverter.GetBytes((long)i).CopyTo(counters, i * 8);
            tape = Read(new SampleArchive().Set(1, "S").Volume("C:").Folder("F").File("a.db", counters).File("b.txt", Content(50, 4)).ToArray());
            Assert.Equal(new[] { "a.db", "b.txt" }, Names(tape.Children[0].Children[0].Children[0]));

            // Block by block: MoveToNextBlock after the tape header leaves the reader at the set.
            string path = Path.Combine(dir, "blocks.bkf");
            File.WriteAllBytes(path, archive);
            using (var stream = new NTBackupStream(path))
            {
                stream.ReadDBLK().MoveToNextBlock(stream);
                Assert.IsType<BODataSetBlock>(stream.ReadDBLK());
            }
        }

        [Fact]
        public void Extracting_a_folder_and_a_set_writes_identical_files_and_reports_each()
        {
            // The big file is 1024 × 1024 + 3000 bytes, so its content spans many 1024-byte blocks
            // of the archive.
            byte[] big = Content(1024 * 1024 + 3000, 4), small = Content(900, 5), other = Content(40, 6);
            TapesSection tape = Read(new SampleArchive().Set(1, "Full").Volume("D:")
                .Folder("Data").File("big.dat", big).File("small.dat", small)
                .Folder("Data\\More").File("other.dat", other).ToArray());
            TapesSection set = tape.Children[0], folder = set.Children[0].Children[0];
            var saved = new List<string>();
            var counts = new List<int>();
            // ExtractTo hands this node's handlers down to every child, so each file under the
            // folder reports through them.
            folder.FileSave += saved.Add;
            folder.UpdatedFileCount += counts.Add;

            // CreateFolder is true by default, so the files land in out\Data.
            folder.ExtractTo(last, Path.Combine(dir, "out"));

            Assert.Equal(big, File.ReadAllBytes(Path.Combine(dir, "out", "Data", "big.dat")));
            Assert.Equal(small, File.ReadAllBytes(Path.Combine(dir, "out", "Data", "small.dat")));
            Assert.Equal(new[] { "big.dat", "small.dat" }, saved);
            // The count grows by one for each file, so two files give 1 and then 2.
            Assert.Equal(new[] { 1, 2 }, counts);
            Assert.True(folder.Processed);

            saved.Clear();
            set.FileSave += saved.Add;
            // The set holds the already processed "Data" folder, which ExtractTo skips. Only
            // "Data\\More" is written, so just other.dat is reported.
            set.ExtractTo(last, Path.Combine(dir, "set"));

            Assert.Equal(new[] { "other.dat" }, saved);
            // The volume name "D: " is trimmed, and its ':' is replaced by '_', which gives the
            // folder D_ under Set-0.
            string volumeDir = Path.Combine(dir, "set", "Set-0", "D_");
            Assert.Equal(other, File.ReadAllBytes(Path.Combine(volumeDir, "Data", "More", "other.dat")));
            Assert.False(File.Exists(Path.Combine(volumeDir, "Data", "big.dat")));

            // Processed must be cleared on the folder and on each file, or ExtractTo would skip
            // them.
            folder.Processed = false;
            folder.Children.ForEach(f => f.Processed = false);
            // With CreateFolder false, the files go straight into the target folder with no "Data"
            // level.
            folder.CreateFolder = false;
            folder.ExtractTo(last, Path.Combine(dir, "again"));
            Assert.Equal(small, File.ReadAllBytes(Path.Combine(dir, "again", "small.dat")));

            // A file that can't be written fails the extraction, and is not reported as saved.
            folder.Processed = false;
            folder.Children.ForEach(f => f.Processed = false);
            // A directory named small.dat stands where the file must be written, so creating the
            // file fails.
            Directory.CreateDirectory(Path.Combine(dir, "blocked", "small.dat"));
            saved.Clear();
            Assert.Throws<UnauthorizedAccessException>(() => folder.ExtractTo(last, Path.Combine(dir, "blocked")));
            // The save event fires only after ReadFileDBLK returns. big.dat, written before the
            // failure, is reported, and small.dat is not.
            Assert.Equal(new[] { "big.dat" }, saved);

            // A folder name from the archive that climbs out of the chosen folder is refused.
            TapesSection volume = Read(new SampleArchive().Set(1, "S").Volume("C:").Folder("..\\..\\escaped")
                .File("x.txt", Content(5, 13)).ToArray()).Children[0].Children[0];
            // The volume goes to target\C_. The folder "..\\..\\escaped" would resolve from there
            // to dir\escaped, outside target, so PathInside throws before anything is created.
            Assert.Throws<IOException>(() => volume.ExtractTo(last, Path.Combine(dir, "target")));
            Assert.False(Directory.Exists(Path.Combine(dir, "escaped")));
        }

        [Fact]
        public void Junk_before_a_block_is_skipped_and_the_block_still_listed()
        {
            // Junk(37) writes 39 bytes after the first file, so the "Second" DIRB block starts off
            // its 1024-byte boundary, and the reader must find it by searching.
            TapesSection tape = Read(new SampleArchive().Set(1, "Damaged").Volume("C:")
                .Folder("First").File("one.txt", Content(100, 7))
                .Junk(37).Folder("Second").File("two.txt", Content(200, 8)).ToArray());

            TapesSection volume = tape.Children[0].Children[0];
            Assert.Equal(new[] { "First", "Second" }, Names(volume));
            Assert.Equal(new[] { "two.txt" }, Names(volume.Children[1]));
            // Reading past the junk marks the archive as corrupted.
            Assert.True(GlobalData.Corrupted);

            // Entries whose name length byte is damaged, to 0 and to 1: each is left out, and reading goes on.
            byte[] archive = new SampleArchive().Set(1, "S").Volume("C:").Folder("F").File("a.txt", Content(10, 1))
                .File("nameless", Content(10, 2)).File("b.txt", Content(10, 3)).File("broken", Content(10, 4)).File("c.txt", Content(10, 5)).ToArray();
            // The second entry, "nameless", gets length 0, and the fourth, "broken", gets length
            // 1.
            SetNameLength(archive, 2, 0);
            SetNameLength(archive, 4, 1);
            Assert.Equal(new[] { "a.txt", "b.txt", "c.txt" }, Names(Read(archive).Children[0].Children[0].Children[0]));
        }

        // Sets the name length byte of the archive's n-th file entry (from 1).
        private static void SetNameLength(byte[] archive, int n, byte length)
        {
            // Scans for the ASCII bytes "ETED" and counts down n at each match. Offset 22 holds
            // the name length byte that SampleArchive.File writes after 4 + 4 + 8 + 4 + 2 bytes.
            for (int i = 0; i < archive.Length; i++)
                if (archive[i] == 'E' && archive[i + 1] == 'T' && archive[i + 2] == 'E' && archive[i + 3] == 'D' && --n == 0)
                {
                    archive[i + 22] = length;
                    return;
                }
        }

        [Fact]
        public void An_empty_file_is_listed_and_extracted()
        {
            byte[] after = Content(64, 9);
            // The empty entry sits between two entries, to show that the reader finds the next
            // entry right after an entry with no content.
            TapesSection tape = Read(new SampleArchive().Set(1, "S").Volume("C:").Folder("F")
                .File("before.txt", Content(10, 10)).File("empty.txt", new byte[0]).File("after.txt", after).ToArray());
            TapesSection folder = tape.Children[0].Children[0].Children[0];
            Assert.Equal(new[] { "before.txt", "empty.txt", "after.txt" }, Names(folder));

            // With CreateFolder false, the files are written straight into dir.
            folder.CreateFolder = false;
            folder.ExtractTo(last, dir);

            Assert.Empty(File.ReadAllBytes(Path.Combine(dir, "empty.txt")));
            // after.txt matching its content shows that reading past the empty file starts at the
            // right offset.
            Assert.Equal(after, File.ReadAllBytes(Path.Combine(dir, "after.txt")));
        }

        [Fact]
        public void Two_sets_are_listed_each_with_its_own_volume()
        {
            TapesSection tape = Read(new SampleArchive().Set(1, "Monday").Volume("C:").Folder("Mon").File("m.txt", Content(20, 11))
                .Set(2, "Tuesday").Volume("E:").Folder("Tue").File("t.txt", Content(30, 12)).ToArray());

            Assert.Equal(new[] { "Set-0", "Set-1" }, Names(tape));
            // The second set lists only its own volume, E:, and not the C: of the first.
            Assert.Equal(new[] { "E: " }, Names(tape.Children[1]));
            Assert.Equal(new[] { "t.txt" }, Names(tape.Children[1].Children[0].Children[0]));

            // The second set in the latter half of an archive under 2 MiB: the search for sets ends.
            tape = Read(new SampleArchive().Set(1, "Monday").Volume("C:").Folder("Mon").File("m.txt", Content(200000, 11))
                .Set(2, "Tuesday").Volume("E:").Folder("Tue").File("t.txt", Content(30, 12)).ToArray());
            Assert.Equal(new[] { "Set-0", "Set-1" }, Names(tape));
        }

        [Fact]
        public void A_file_that_is_not_an_archive_fails_to_read()
        {
            // 500 repeats of a 19-character text, 9500 bytes with no backup blocks in them.
            byte[] text = System.Text.Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("not a backup file. ", 500)));
            BKFFile bkf = Open(text);

            // The test pins the exception that the reader throws for such input.
            Assert.Throws<NullReferenceException>(() => bkf.ReadBKFFile());

            // An archive with its media header and no set lists nothing.
            Assert.Empty(Read(new SampleArchive().ToArray()).Children);

            // A BKFFile with no file open (as one is whose file could not be opened) closes, as its finalizer does.
            new BKFFile().Close();
        }

        [Fact]
        public void PartialScanValue_and_StopLoading_end_the_listing_early()
        {
            SampleArchive sample = new SampleArchive().Set(1, "S").Volume("C:").Folder("F");
            // Six files of 100000 bytes each, so half of the archive holds only some of them.
            for (int i = 0; i < 6; i++)
                sample.File("f" + i + ".dat", Content(100000, i));
            byte[] archive = sample.ToArray();

            TapesSection partial = Read(archive, bkf => bkf.PartialScanValue = 50);
            int listed = partial.Children[0].Children[0].Children[0].Children.Count;
            // Scanning 50 percent lists at least one file and fewer than all six.
            Assert.InRange(listed, 1, 5);

            // StopLoading is set when the count reaches 2, so exactly two files are listed.
            TapesSection stopped = Read(archive, bkf => bkf.FileCountChange += (count, node) => { if (count == 2) bkf.StopLoading = true; });
            Assert.Equal(2, stopped.Children[0].Children[0].Children[0].Children.Count);
        }

        [Fact]
        public void StopSaving_stops_an_extraction()
        {
            TapesSection tape = Read(new SampleArchive().Set(1, "S").Volume("C:").Folder("F")
                .File("1.txt", Content(10, 1)).File("2.txt", Content(10, 2)).ToArray());
            TapesSection folder = tape.Children[0].Children[0].Children[0];
            // The handler runs after the first file is saved. ExtractTo checks the flag before
            // each node, so the second file is never written.
            folder.FileSave += name => TapesSection.StopSaving = true;

            folder.ExtractTo(last, dir);

            Assert.True(File.Exists(Path.Combine(dir, "F", "1.txt")));
            Assert.False(File.Exists(Path.Combine(dir, "F", "2.txt")));
            // ExtractTo sets Processed to !StopSaving, so a stopped folder stays unprocessed and
            // can be extracted again.
            Assert.False(folder.Processed);
        }

        [Fact]
        public void ReadDate_unpacks_MTF_dates()
        {
            string path = Path.Combine(dir, "dates");
            // Three dates of five bytes each. Each ReadDate call reads the next five, and the
            // middle date is all zeros.
            File.WriteAllBytes(path, new byte[] { 0x1F, 0xAB, 0x14, 0xE2, 0x5E, 0, 0, 0, 0, 0, 0x1F, 0xAB, 0xFF, 0xE2, 0x5E });
            using (var stream = new NTBackupStream(path))
            {
                Assert.Equal(new DateTime(2026, 12, 10, 14, 9, 30), stream.ReadDate());
                // All zero bytes give DateTime's default value.
                Assert.Equal(new DateTime(), stream.ReadDate());
                Assert.Equal(new DateTime(1901, 1, 1, 1, 1, 1), stream.ReadDate());
            }
        }
    }
}
