/*
 * Tests that drive BlobCommandLine through its argument list, as Main does, and check exit codes,
 * captured console text and the files left behind. xUnit builds a new instance for each test, so
 * every test gets its own container name and empty temp folder, and the tests do not share blobs.
 * Run adds the container and storageName pairs to each call, and LocalFile writes the files to
 * upload.
 */
namespace ELROVAN.Azure.Blob.Api.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Xunit;

    /// <summary>
    /// Runs the program's commands as Main does. The storage tests need Azurite on 127.0.0.1:10000
    /// (tests/run.sh starts it); blobEndpoint and storageKey come from tests/App.config.
    /// </summary>
    public class BlobCommandLineTests
    {
        /// <summary>
        /// "N" gives 32 lowercase hex digits, and the leading letter makes a 33-character name that
        /// fits Azure's container naming rules.
        /// </summary>
        private string _container = "t" + Guid.NewGuid().ToString("N");

        private string _folder = Directory.CreateTempSubdirectory().FullName;

        private string _output;

        /// <summary>
        /// Console.Out is restored in finally, so a throwing command does not leave later tests
        /// writing into this writer, and _output still holds what was printed before the throw.
        /// </summary>
        private int RunCommandLine(params string[] args)
        {
            var writer = new StringWriter();
            var console = Console.Out;
            Console.SetOut(writer);
            try
            {
                return new BlobCommandLine(args.ToList()).Run();
            }
            finally
            {
                Console.SetOut(console);
                _output = writer.ToString();
            }
        }

        private int Run(string action, string fileName, params string[] more)
        {
            // The arguments are name/value pairs after the action and file name, so extra options
            // in more must also come in pairs.
            var args = new List<string> { action, fileName, "container", _container, "storageName", "devstoreaccount1" };
            args.AddRange(more);
            return RunCommandLine(args.ToArray());
        }

        private string LocalFile(string name, string text)
        {
            var path = Path.Combine(_folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Judged by the valid calls in the other tests, each case breaks one rule: an unknown
        /// action, upload with no container, or download with no localPath.
        /// </summary>
        [Theory]
        [InlineData("move", "a.txt", "container", "box", "storageName", "devstoreaccount1")]
        [InlineData("upload", "a.txt", "storageName", "devstoreaccount1")]
        [InlineData("download", "a.txt", "container", "box", "storageName", "devstoreaccount1")]
        public void InvalidCommandLineReturns103(params string[] args)
        {
            Assert.Equal(BlobCommandLine.EXIT_CODE_INVALID_COMMANDLINE, RunCommandLine(args));
            Assert.Contains("Invalid command line", _output);
        }

        [Fact]
        public void StorageKeyOnCommandLineWinsOverConfig()
        {
            // The key differs from the one in App.config, so the request fails authentication only
            // if the command-line key is used; the exception escapes Run.
            Assert.Throws<global::Azure.RequestFailedException>(() => Run("dir", "x", "storageKey", Convert.ToBase64String(new byte[64])));
        }

        [Fact]
        public void DirListsUploadedFiles()
        {
            Assert.Equal(0, Run("upload", LocalFile("a.txt", "a")));
            Assert.Equal(0, Run("upload", LocalFile("b.txt", "b")));
            // Braces in the name check that such a name is uploaded and listed as it is.
            Assert.Equal(0, Run("upload", LocalFile("c{1}.txt", "c")));

            Assert.Equal(0, Run("dir", "x"));
            Assert.Contains("a.txt", _output);
            Assert.Contains("b.txt", _output);
            Assert.Contains("c{1}.txt", _output);
        }

        [Fact]
        public void DownloadWritesTheBlobIntoLocalPath()
        {
            Run("upload", LocalFile("a.txt", "some bytes"));
            var target = Directory.CreateTempSubdirectory().FullName;

            Assert.Equal(0, Run("download", "a.txt", "localPath", target));
            Assert.Equal("some bytes", File.ReadAllText(Path.Combine(target, "a.txt")));
        }

        [Fact]
        public void DeleteReturns104WhenTheBlobIsGone()
        {
            Run("upload", LocalFile("a.txt", "a"));

            Assert.Equal(0, Run("delete", "a.txt"));
            // The second delete finds no blob, so DeleteBlobIfExists yields false and the command
            // returns 104.
            Assert.Equal(BlobCommandLine.EXIT_CODE_DELETE_FAILED, Run("delete", "a.txt"));
        }

        [Fact]
        public void UploadOfMissingLocalFileReturns101()
        {
            Assert.Equal(BlobCommandLine.EXIT_CODE_FILENAME_NOT_FOUND, Run("upload", Path.Combine(_folder, "none.txt")));
            Assert.Contains("Local file not found", _output);
        }

        [Fact]
        public void DownloadOfMissingBlobReturns102AndLeavesNoFile()
        {
            Assert.Equal(BlobCommandLine.EXIT_CODE_DOWNLOAD_FAILED, Run("download", "none.txt", "localPath", _folder));
            // BlobManager.Download returns before DownloadTo when the blob is missing, and this
            // test writes nothing else to _folder, so it stays empty.
            Assert.Empty(Directory.GetFiles(_folder));
        }
    }
}
