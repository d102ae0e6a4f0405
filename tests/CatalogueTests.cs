using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using NetAffxLibraryHandler;
using Xunit;

namespace NetAffxLibraryHandler.Tests
{
    public class CatalogueTests
    {
        private const string Catalogue = @"{
 ""1"": {""name"": ""ArrayA"", ""display"": ""Array A"", ""package"": ""ArrayA.r1"", ""version"": ""1"", ""version_date"": ""20200101"",
   ""files"": [[[
     {""type"": ""Library"", ""name"": ""a.cdf"", ""description"": ""lib"", ""size_actual"": 10, ""size_compressed"": 5, ""compression_type"": ""zip"",
      ""path"": ""http://h/a.zip"", ""file_checksum"": ""aa"", ""zip_checksum"": ""za"", ""date"": ""20150301-14:05:09""},
     {""type"": ""Thresholds_defaults"", ""name"": ""t.xml"", ""description"": ""thr"", ""size_actual"": 3, ""size_compressed"": 2, ""compression_type"": ""zip"",
      ""path"": ""http://h/t.zip"", ""file_checksum"": ""tt"", ""zip_checksum"": ""zt"", ""date"": ""20150302-01:02:03""}]]]},
 ""2"": {""name"": ""ArrayB"", ""display"": ""Array B"", ""package"": ""ArrayB.r2"", ""version"": ""2"", ""version_date"": ""20210101"",
   ""files"": [[[
     {""type"": ""Library"", ""name"": ""b.cdf"", ""description"": ""lib"", ""size_actual"": 20, ""size_compressed"": 7, ""compression_type"": ""zip"",
      ""path"": ""http://h/b.zip"", ""file_checksum"": ""bb"", ""zip_checksum"": ""zb"", ""date"": ""not a date""},
     {""type"": ""Thresholds_defaults"", ""name"": ""t.xml"", ""description"": ""thr"", ""size_actual"": 3, ""size_compressed"": 2, ""compression_type"": ""zip"",
      ""path"": ""http://h/t.zip"", ""file_checksum"": ""tt"", ""zip_checksum"": ""zt"", ""date"": ""20150302-01:02:03""}]]]}
}";

        [Fact]
        public void InitializeArraysPutsSharedThresholdsFirstAndKeepsEachArraysOwnFiles()
        {
            // InitializeArrays works on the raw JSON string alone, with no fetch.
            var arrays = NetAffxLibraryFiles.InitializeArrays(Catalogue);

            // The threshold file shared by both arrays ends up once in a separate first entry.
            Assert.Equal(new[] { "Analysis Thresholds", "ArrayA", "ArrayB" }, arrays.Select(a => a.ArrayName));
            var thresholds = Assert.Single(arrays[0].Files);
            Assert.Equal("t.xml", thresholds.FileName);
            // "20150302-01:02:03" is read as yyyyMMdd-HH:mm:ss, giving 2 March 2015 at 01:02:03.
            Assert.Equal(new DateTime(2015, 3, 2, 1, 2, 3), thresholds.CreatedDate);

            var fileA = Assert.Single(arrays[1].Files);
            // The sizes are long, so the expected values are written 10L and 5L; a boxed int would
            // not equal a boxed long.
            Assert.Equal(new object[] { "a.cdf", 10L, 5L, "aa", "http://h/a.zip" }, new object[] { fileA.FileName, fileA.ActualSize, fileA.CompressedSize, fileA.FileChecksum, fileA.UrlPath });
            Assert.Equal(new DateTime(2015, 3, 1, 14, 5, 9), fileA.CreatedDate);
            Assert.Equal("ArrayB.r2", arrays[2].PackageName);
            var fileB = Assert.Single(arrays[2].Files);
            Assert.Equal(new object[] { "b.cdf", 20L, 7L, "bb" }, new object[] { fileB.FileName, fileB.ActualSize, fileB.CompressedSize, fileB.FileChecksum });
            // "not a date" does not fail the parse and gives DateTime(0) instead.
            Assert.Equal(new DateTime(0), fileB.CreatedDate);
        }
    
        [Fact]
        public void ApplicationConnectionArraysFetchesTheServersCatalogueAndRefusesAWrongPassword()
        {
            using (var host = new TestHost())
            {
                // Here the catalogue comes from the TestHost's server, which builds it from the
                // sample folder.
                var arrays = NetAffxClient.ApplicationConnectionArrays(host.Config, TestHost.User, NetAffxClient.ConvertToSecureString(TestHost.Password));

                Assert.Equal(new[] { "Analysis Thresholds", "DemoA", "DemoB" }, arrays.Select(a => a.ArrayName));
                Assert.Equal("thresholds_defaults.xml", Assert.Single(arrays[0].Files).FileName);
                Assert.Equal(new[] { "DemoA.r1.annot.csv", "DemoA.r1.axiomgt1.xml" }, arrays[1].Files.Select(f => f.FileName));
                foreach (var file in arrays[1].Files)
                {
                    // Checksums and sizes are recomputed from the sample files, so the test holds
                    // whatever those files contain.
                    var content = File.ReadAllBytes(Path.Combine(TestHost.Sample, "DemoA.r1", file.FileName));
                    Assert.Equal(ArrayTypeInteragator.GetMd5Hash(MD5.Create().ComputeHash(content)), file.FileChecksum);
                    Assert.Equal(content.LongLength, file.ActualSize);
                    Assert.Equal("zip", file.CompressedType);
                }

                // Assert.Throws needs the exact type Exception, not a subclass. The server answers
                // a wrong password with 401.
                var error = Assert.Throws<Exception>(() => NetAffxClient.ApplicationConnectionArrays(host.Config, TestHost.User, NetAffxClient.ConvertToSecureString("wrong")));
                Assert.Equal(NetAffxConstants.ConnectionErrorMsg, error.Message);
            }
        }
    }
}
