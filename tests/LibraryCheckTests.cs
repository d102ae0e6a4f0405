using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AGATHA_Library;
using AlternateDataStreams;
using Xunit;

namespace NetAffxLibraryHandler.Tests
{
    public class LibraryCheckTests
    {
        /// <summary>
        /// The catalogue to check is handed over through Arrays, and the library is read from the
        /// host's real folder.
        /// </summary>
        private static ArrayTypeInteragator Interagator(TestHost host, NetAffxArrayCollection arrays)
        {
            return new ArrayTypeInteragator(host.Config, new LibraryService(host.Config), new LoggingService()) { Arrays = arrays };
        }

        [Fact]
        public void CheckArraysHidesWhatNeedsNothingAndReportsProgress()
        {
            using (var host = new TestHost())
            {
                // Only DemoA and the thresholds are copied, both matching the catalogue, and DemoB
                // has no local package.
                host.CopyToLibrary("DemoA.r1", "DemoA.r1");
                host.CopyToLibrary("Thresholds_defaults", host.Config.GetDefaultThresholdConfigsDir());
                var checker = Interagator(host, host.FetchCatalogue());
                var progress = new List<double>();
                checker.ProgressUpdated += progress.Add;

                checker.CheckArrays();

                // Both up-to-date entries are dropped, and so is DemoB, which has no package of
                // its array locally.
                Assert.Empty(checker.Arrays);
                // For three catalogue entries the expected progress is 0 and then 1/3.
                Assert.Equal(new[] { 0.0, 1.0 / 3 }, progress);
                // One local array type is expected, DemoA.
                Assert.Equal(1, checker.GetLocalArrayTypeCount());

                // The catalogue is fetched again so the second check starts from all three
                // entries.
                checker = Interagator(host, host.FetchCatalogue());
                checker.ShowAllArrays = true;
                checker.CheckArrays();

                // With ShowAllArrays all three entries stay. DemoB is not local, so every one of
                // its files needs an update.
                Assert.Equal(new[] { true, true, false }, checker.Arrays.Select(a => a.IsLocal));
                Assert.All(checker.Arrays.Take(2), a => Assert.False(a.Update));
                Assert.All(checker.Arrays[2].Files, f => Assert.True(f.RequiresUpdate));
            }
        }

        [Fact]
        public void CheckArraysFlagsChangedAndMissingFiles()
        {
            using (var host = new TestHost())
            {
                var demoA = host.CopyToLibrary("DemoA.r1", "DemoA.r1");
                // Appending a line changes the checksum of DemoA's annotation file.
                File.AppendAllText(Path.Combine(demoA, "DemoA.r1.annot.csv"), "DA-0003,1,10700\n");
                var demoB = host.CopyToLibrary("DemoB.r2", "DemoB.r2");
                // Deleting one DemoB file makes that file DemoB's only updatable one.
                File.Delete(Path.Combine(demoB, "DemoB.r2.SS1.xml"));
                var checker = Interagator(host, host.FetchCatalogue());

                checker.CheckArrays();

                Assert.Equal(new[] { "Analysis Thresholds", "DemoA", "DemoB" }, checker.Arrays.Select(a => a.ArrayName));
                Assert.All(checker.Arrays, a => Assert.Equal("Update Available", a.Comment));
                // The thresholds folder holds nothing in this test, so its file is missing.
                // Threshold files are listed by full path under that folder while array files are
                // listed by name, and ForceCheck is set.
                Assert.Equal(new[] { Path.Combine(host.Config.GetDefaultThresholdConfigsDir(), "thresholds_defaults.xml") }, checker.Arrays[0].UpdatableFiles);
                Assert.True(checker.Arrays[0].ForceCheck);
                Assert.Equal(new[] { "DemoA.r1.annot.csv" }, checker.Arrays[1].UpdatableFiles);
                // Files follow catalogue order, annot.csv and then axiomgt1.xml, so only the first
                // needs an update.
                Assert.Equal(new[] { true, false }, checker.Arrays[1].Files.Select(f => f.RequiresUpdate));
                Assert.Equal(new[] { "DemoB.r2.SS1.xml" }, checker.Arrays[2].UpdatableFiles);

                // Checked again once everything is restored, nothing is left to update.
                File.Copy(Path.Combine(TestHost.Sample, "DemoA.r1", "DemoA.r1.annot.csv"), Path.Combine(demoA, "DemoA.r1.annot.csv"), true);
                File.Copy(Path.Combine(TestHost.Sample, "DemoB.r2", "DemoB.r2.SS1.xml"), Path.Combine(demoB, "DemoB.r2.SS1.xml"));
                host.CopyToLibrary("Thresholds_defaults", host.Config.GetDefaultThresholdConfigsDir());
                // The same checker is reused, so CheckArrays runs again on the entries still held
                // in Arrays.
                checker.CheckArrays();
                Assert.Empty(checker.Arrays);
            }
        }

        [Fact]
        public void CheckArraysTakesAMatchingMetaStreamAndFlagsAnotherPackageOfTheArray()
        {
            using (var host = new TestHost())
            {
                var demoA = host.CopyToLibrary("DemoA.r1", "DemoA.r1");
                // DemoB's files go under package DemoB.r1 while the catalogue lists DemoB.r2, so
                // the array exists locally only in another package.
                host.CopyToLibrary("DemoB.r2", "DemoB.r1");
                var thresholds = host.CopyToLibrary("Thresholds_defaults", host.Config.GetDefaultThresholdConfigsDir());
                var arrays = host.FetchCatalogue();
                // A threshold file rewritten after its meta stream, with the content unchanged.
                var thresholdsEntry = arrays[0];
                var rewritten = Path.Combine(thresholds, thresholdsEntry.Files[0].FileName);
                // The stream is written as TIME,CHECKSUM with a time one hour before the file's
                // last write, so it does not match the file. The content is unchanged, and the
                // entry is still expected not to need an update.
                Assert.True(ADSFile.Write(File.GetLastWriteTimeUtc(rewritten).AddHours(-1) + "," + thresholdsEntry.Files[0].FileChecksum, rewritten, "meta"));
                var changed = Path.Combine(demoA, "DemoA.r1.annot.csv");
                File.AppendAllText(changed, "DA-0003,1,10700\n");
                var checksum = arrays.Single(a => a.ArrayName == "DemoA").Files[0].FileChecksum;
                // This stream carries the file's current write time and the catalogue checksum, so
                // DemoA is expected to pass although its content changed.
                Assert.True(ADSFile.Write(File.GetLastWriteTimeUtc(changed) + "," + checksum, changed, "meta"));
                var checker = Interagator(host, arrays);

                checker.CheckArrays();

                Assert.False(thresholdsEntry.Update);
                // Only DemoB remains: another package of the array leaves it not local and flags
                // every one of its files.
                var demoB = Assert.Single(checker.Arrays);
                Assert.Equal("DemoB", demoB.ArrayName);
                Assert.True(demoB.Update);
                Assert.False(demoB.IsLocal);
                Assert.All(demoB.Files, f => Assert.True(f.RequiresUpdate));
            }
        }

        [Fact]
        public void Apt1ToApt2ConversionConvertsEachParameterFileWithoutApt2()
        {
            using (var host = new TestHost())
            {
                var demoA = host.CopyToLibrary("DemoA.r1", "DemoA.r1");
                var demoB = host.CopyToLibrary("DemoB.r2", "DemoB.r2");
                File.WriteAllText(Path.Combine(demoA, "Old.axiomgt1.xml"), "<old/>");
                File.WriteAllText(Path.Combine(demoA, "Old.axiomgt1.apt2.xml"), "<kept/>");
                File.WriteAllText(Path.Combine(demoB, "Large.axiomgt1.xml"), new string('x', 1 << 20));

                Assert.True(Task.Run(() => ArrayTypeInteragator.Apt1ToApt2Conversion(host.Config, new LoggingService())).Wait(60000));

                Assert.Equal(File.ReadAllText(Path.Combine(demoA, "DemoA.r1.axiomgt1.xml")), File.ReadAllText(Path.Combine(demoA, "DemoA.r1.axiomgt1.apt2.xml")));
                Assert.Equal(File.ReadAllText(Path.Combine(demoB, "DemoB.r2.SS1.xml")), File.ReadAllText(Path.Combine(demoB, "DemoB.r2.SS1.apt2.xml")));
                Assert.Equal("<kept/>", File.ReadAllText(Path.Combine(demoA, "Old.axiomgt1.apt2.xml")));
                // Each conversion appends one line to the --log-file log. The three lines are for
                // DemoA's, DemoB's and Large's files, since Old is skipped.
                Assert.Equal(3, File.ReadAllLines(Path.Combine(host.Config.LogDirectory, "apt1-param-convert.log")).Length);
            }
        }
    }
}
