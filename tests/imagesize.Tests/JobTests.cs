/*
 * Runs the program end to end for its three job files: each test builds a new temporary folder,
 * writes input files and a job file, starts imagesize.exe there through RunProgram and then checks
 * the files left behind. The download tests serve their source JPEGs from a local Server, and the
 * job file names them through its Prefix. Every test also checks that the job file is deleted
 * after the run, including runs where an entry fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace imagesize.Tests
{
    // The jobs as users run them: the built imagesize.exe started with mono in a folder holding
    // the job file. The form runs its jobs on its first activation, so a display with a window
    // manager must be running.
    public class JobTests
    {
        static string NewFolder()
        {
            // A new GUID per call keeps the folders of separate tests and runs apart; they are not
            // removed afterwards.
            string dir = Path.Combine(Path.GetTempPath(), "imagesize-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        static void RunProgram(string dir)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "imagesize.exe");
            // The quoted path keeps spaces in the build folder from splitting the argument, and
            // the job folder becomes the working directory.
            var start = new ProcessStartInfo("mono", "\"" + exe + "\"") { WorkingDirectory = dir, UseShellExecute = false };
            using (Process p = Process.Start(start))
            {
                // The program must exit by itself within 60 seconds; a hung process is killed
                // first so it does not outlive the test, then the assertion fails.
                bool ended = p.WaitForExit(60000);
                if (!ended) p.Kill();
                Assert.True(ended, "the program did not end by itself");
            }
        }

        /// <summary>
        /// The download tests compare saved files with these exact bytes, so the same array is
        /// served and later checked.
        /// </summary>
        internal static byte[] Jpeg(int width, int height, Color color)
        {
            using (var bmp = new Bitmap(width, height))
            using (var ms = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(bmp)) g.Clear(color);
                bmp.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }

        static Size SizeOf(string file)
        {
            using (Image img = Image.FromFile(file))
            {
                // Asserts the output is really JPEG-encoded, not only named .jpg, before returning
                // its size.
                Assert.Equal(ImageFormat.Jpeg.Guid, img.RawFormat.Guid);
                return img.Size;
            }
        }

        // Serves the given paths on 127.0.0.1 and answers any other path with 404.
        sealed class Server : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            public readonly string Prefix;

            public Server(Dictionary<string, byte[]> files)
            {
                // Binding to port 0 lets the system pick a free port, which is released here and
                // then claimed by the HttpListener.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Prefix = "http://127.0.0.1:" + port + "/";
                listener.Prefixes.Add(Prefix);
                listener.Start();
                // The thread serves one request at a time until Dispose closes the listener;
                // GetContext then throws and the empty catch ends the loop, and IsBackground keeps
                // the thread from holding the test process open.
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            HttpListenerContext c = listener.GetContext();
                            byte[] body;
                            // Only the URL path is matched, so the keys start with a slash and any
                            // query string is ignored.
                            if (files.TryGetValue(c.Request.Url.AbsolutePath, out body))
                                c.Response.OutputStream.Write(body, 0, body.Length);
                            else
                                c.Response.StatusCode = 404;
                            c.Response.Close();
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
            }

            public void Dispose() { listener.Close(); }
        }

        [Fact]
        public void CompactsTheNamedDatabaseAndRemovesTheJobFile()
        {
            string dir = NewFolder();
            string db = Path.Combine(dir, "shop.mdb");
            File.WriteAllText(db, "database pages");
            // The job file holds the database path followed by CRLF.
            File.WriteAllText(Path.Combine(dir, "accesscompact.txt"), db + "\r\n");
            RunProgram(dir);
            Assert.False(File.Exists(Path.Combine(dir, "accesscompact.txt")));
            // The stub engine copies pages unchanged, so besides the temporary copy being gone,
            // the content check below shows the database came back intact.
            Assert.False(File.Exists(Path.Combine(dir, "shoptmp.mdb")));
            Assert.Equal("database pages", File.ReadAllText(db));

            // A database that does not exist fails inside the try, and the job file still goes.
            string missing = NewFolder();
            File.WriteAllText(Path.Combine(missing, "accesscompact.txt"), Path.Combine(missing, "nothere.mdb"));
            RunProgram(missing);
            Assert.False(File.Exists(Path.Combine(missing, "accesscompact.txt")));
            // No job file, no database and no temporary copy remain in the folder.
            Assert.Empty(Directory.GetFiles(missing));
        }

        [Fact]
        public void DownloadsEachEntryIntoHpimgWithItsThumbnail()
        {
            byte[] a = Jpeg(600, 300, Color.Red), b = Jpeg(200, 500, Color.Blue);
            var files = new Dictionary<string, byte[]> { { "/pics/a.jpg", a }, { "/pics/b.jpg", b } };
            using (var server = new Server(files))
            {
                string dir = NewFolder();
                // The second line joins the server prefix, the marker repaceimg# and
                // comma-terminated path$name entries, where name becomes the saved file name.
                File.WriteAllText(Path.Combine(dir, "imgchange.txt"),
                    "300,200,80\r\n" + server.Prefix + "repaceimg#pics/a.jpg$abc,pics/b.jpg$def,pics/gone.jpg$ghi,\r\n");
                RunProgram(dir);
                string hpimg = Path.Combine(dir, "HPIMG");
                Assert.Equal(a, File.ReadAllBytes(Path.Combine(hpimg, "abc.jpg")));
                Assert.Equal(b, File.ReadAllBytes(Path.Combine(hpimg, "def.jpg")));
                // Both thumbnails are exactly 300x200 although the sources are 600x300 and
                // 200x500, so the output size is the box from the first line whatever the source
                // ratio.
                Assert.Equal(new Size(300, 200), SizeOf(Path.Combine(hpimg, "zip_abc.jpg")));
                Assert.Equal(new Size(300, 200), SizeOf(Path.Combine(hpimg, "zip_def.jpg")));
                // gone.jpg is answered with 404 and leaves nothing, so only the two originals and
                // two thumbnails exist.
                Assert.Equal(4, Directory.GetFiles(hpimg).Length);
                Assert.False(File.Exists(Path.Combine(dir, "imgchange.txt")));
            }
        }

        [Fact]
        public void CompressesOriginalsIntoTheJpgFolder()
        {
            byte[] b = Jpeg(500, 400, Color.Green);
            using (var server = new Server(new Dictionary<string, byte[]> { { "/pics/b.jpg", b } }))
            {
                string dir = NewFolder();
                Directory.CreateDirectory(Path.Combine(dir, "图片"));
                File.WriteAllBytes(Path.Combine(dir, "图片", "a.jpg"), Jpeg(800, 600, Color.Red));
                // a.jpg is present only locally and b.jpg only on the server, which is reached
                // through the prefix plus pics/.
                File.WriteAllText(Path.Combine(dir, "imgback.txt"), "240,160,80\r\n" + server.Prefix + "pics/#a.jpg,b.jpg,\r\n");
                RunProgram(dir);
                Assert.Equal(b, File.ReadAllBytes(Path.Combine(dir, "图片", "b.jpg")));
                // Both compressed copies go to 图片/JPG under a new_ prefix at exactly the 240x160
                // given on the first line.
                Assert.Equal(new Size(240, 160), SizeOf(Path.Combine(dir, "图片", "JPG", "new_a.jpg")));
                Assert.Equal(new Size(240, 160), SizeOf(Path.Combine(dir, "图片", "JPG", "new_b.jpg")));
                Assert.False(File.Exists(Path.Combine(dir, "imgback.txt")));
            }

            // A width of 100 or less leaves the entries alone.
            string small = NewFolder();
            Directory.CreateDirectory(Path.Combine(small, "图片"));
            File.WriteAllBytes(Path.Combine(small, "图片", "a.jpg"), Jpeg(800, 600, Color.Red));
            // No server is started and the second line has no prefix, as these entries are left
            // alone.
            File.WriteAllText(Path.Combine(small, "imgback.txt"), "100,300,80\r\n#a.jpg,\r\n");
            RunProgram(small);
            // No JPG folder is created, yet the job file is still removed.
            Assert.False(Directory.Exists(Path.Combine(small, "图片", "JPG")));
            Assert.False(File.Exists(Path.Combine(small, "imgback.txt")));
        }
    }
}
