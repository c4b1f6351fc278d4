/*
 * Runs the exe's -s3 upload against a local s3rver started once for the class, with the endpoint
 * and keys passed through environment variables. Objects are then read back over plain HTTP from
 * bucket/up/name. The tests cover a first upload and a repeat run, re-upload after a content
 * change or a newer write time, and an empty bucket name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace File_Processor.Tests
{
    /// <summary>
    /// Starts the S3 stand-in server, s3rver from stubs/, on a free loopback port.
    /// </summary>
    public sealed class S3Server : IDisposable
    {
        private readonly Process server;
        public readonly string Endpoint;

        public S3Server()
        {
            // Port 0 makes the system pick a free port. The listener is stopped at once so that
            // s3rver can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string stubs = Exe.Folder;
            // Walks up from the exe folder until a parent holds stubs/package.json, where s3rver
            // is installed.
            while (!File.Exists(Path.Combine(stubs, "stubs", "package.json"))) { stubs = Path.GetDirectoryName(stubs.TrimEnd(Path.DirectorySeparatorChar)); }
            // A fresh temp data folder makes every server start with no buckets.
            server = Process.Start(new ProcessStartInfo("node", "node_modules/.bin/s3rver --silent -a 127.0.0.1 -p " + port + " -d " + Exe.TempFolder())
            {
                WorkingDirectory = Path.Combine(stubs, "stubs"),
                UseShellExecute = false
            });
            Endpoint = "http://127.0.0.1:" + port;
            // Polls the port every 200 ms. Once i reaches 100 the filter is false and the
            // SocketException escapes, after about 100 * 200 ms = 20 s.
            for (int i = 0; ; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) { break; } }
                catch (SocketException) when (i < 100) { Thread.Sleep(200); }
            }
        }

        public void Dispose()
        {
            // Kill stops s3rver, and WaitForExit waits until it has ended before the fixture is
            // done.
            server.Kill();
            server.WaitForExit();
        }
    }

    /// <summary>
    /// IClassFixture gives all tests in this class one server. Each test uses its own bucket name.
    /// </summary>
    public class S3Tests : IClassFixture<S3Server>
    {
        private readonly S3Server s3;

        public S3Tests(S3Server s3)
        {
            this.s3 = s3;
        }

        private string Upload(string folder, string bucket, params string[] keys)
        {
            // AWS_ENDPOINT_URL moves the client from US East to the local server, and the key
            // variables let a run without -AWSAccessKey still sign its requests.
            var environment = new Dictionary<string, string> { { "AWS_ENDPOINT_URL", s3.Endpoint }, { "AWS_ACCESS_KEY_ID", "S3RVER" }, { "AWS_SECRET_ACCESS_KEY", "S3RVER" } };
            // Run from another folder: Mono may leave a crash report in the working folder when it exits.
            return Exe.Run(Exe.TempFolder(), environment, new[] { "-path", folder, "-s3", "-bucket", bucket, "-out_folder", "up" }.Concat(keys).ToArray());
        }

        private string Stored(string bucket, string name)
        {
            // Reads the stored object path-style at endpoint/bucket/up/name, the -out_folder
            // prefix.
            using (var client = new WebClient()) { return client.DownloadString(s3.Endpoint + "/" + bucket + "/up/" + name); }
        }

        private static string WriteOld(string folder, string name, string text)
        {
            string path = Exe.Write(folder, name, text);
            // An hour back keeps the file older than its stored copy, so only a change or a later
            // touch marks it modified.
            File.SetLastWriteTime(path, DateTime.Now.AddHours(-1));
            return path;
        }

        [Fact]
        public void UploadStoresEachFileOnceUnderThePrefix()
        {
            string folder = Exe.TempFolder();
            WriteOld(folder, "1.txt", "one");
            WriteOld(folder, "2.txt", "two");
            WriteOld(folder, "3.txt", "three");

            // The first run passes keys on the command line, and every file is stored.
            string output = Upload(folder, "photos", "-AWSAccessKey", "S3RVER", "-AWSSecretKey", "S3RVER");
            Assert.DoesNotContain("Processing Failed", output);
            Assert.Equal("one", Stored("photos", "1.txt"));
            Assert.Equal("three", Stored("photos", "3.txt"));

            // Unchanged files are reported as already in the bucket and none is put again.
            output = Upload(folder, "photos");
            Assert.Contains("File Exists in bucket: up/2.txt", output);
            Assert.DoesNotContain("Putting File", output);
        }

        [Fact]
        public void ChangedContentOrNewerFilesAreUploadedAgain()
        {
            string folder = Exe.TempFolder();
            string changed = WriteOld(folder, "changed.txt", "before");
            string touched = WriteOld(folder, "touched.txt", "same");
            Upload(folder, "rules");

            WriteOld(folder, "changed.txt", "after");
            File.SetLastWriteTime(touched, DateTime.Now.AddHours(1));
            string output = Upload(folder, "rules");
            // The reason line is followed directly by "Putting File:" and the full local path.
            Assert.Contains("File has been modified (MD5)\nPutting File:" + changed, output);
            Assert.Contains("File has been modified (DateTime)\nPutting File:" + touched, output);
            Assert.Equal("after", Stored("rules", "changed.txt"));
        }

        [Fact]
        public void AnEmptyBucketNameUploadsNothing()
        {
            string folder = Exe.TempFolder();
            WriteOld(folder, "1.txt", "one");
            string output = Upload(folder, "");
            // The number of pieces minus one gives the number of occurrences: the prompt appears
            // twice.
            Assert.Equal(2, output.Split(new[] { "Please specify a bucket. -bucket yourbucketname" }, StringSplitOptions.None).Length - 1);
            Assert.DoesNotContain("Putting File", output);
        }
    }
}
