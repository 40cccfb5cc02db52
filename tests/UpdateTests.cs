/*
 * Tests the self-updater DalveLia. Each test publishes files plus FileMd5.inf lines of the form
 * "md5|relative path" under ServerData/update, then constructs the updater with the clientUpdate
 * URL, which alone starts the downloads. Progress is watched through DownloadChange,
 * DownloadFinish and DownloadError messages, queued as "change", "finish" and "error". Files whose
 * local MD5 already matches are skipped, and downloads land in _temp with subfolders flattened.
 * Replace then moves the downloads into place and keeps originals in _bak. A missing temp file
 * makes Replace return false and leaves the original untouched. A hash that never matches is
 * retried DownloadFaileMaxTimes before the error message.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using GalvaTor;
using GalvaTor.Web;
using Xunit;

namespace ralrizo.Tests
{
    /// <summary>The self-update, as UpdateView drives it, from the server stand-in's update folder.</summary>
    public class UpdateTests : TestBase
    {
        /// <summary>
        /// Message handlers enqueue while the test thread polls through WaitFor, hence a concurrent
        /// queue.
        /// </summary>
        private readonly ConcurrentQueue<string> events = new ConcurrentQueue<string>();

        public UpdateTests()
        {
            // xUnit builds a new instance per test, so these registrations are per test, and
            // Dispose must unregister them or old handlers would keep receiving messages.
            Messenger.Default.Register<object>(this, DalveLia.DalveLia.DownloadChange, value => events.Enqueue("change"));
            Messenger.Default.Register<object>(this, DalveLia.DalveLia.DownloadFinish, value => events.Enqueue("finish"));
            Messenger.Default.Register<object>(this, DalveLia.DalveLia.DownloadError, value => events.Enqueue("error"));
        }

        public override void Dispose()
        {
            Messenger.Default.Unregister(this);
            base.Dispose();
        }

        /// <summary>Publishes files into the stand-in's update folder, with the FileMd5.inf lines given.</summary>
        private static void Publish(string[][] files, params string[] md5Lines)
        {
            // Each entry is {relative path, content} under update/client. The MD5 lines are
            // written verbatim, so a test can list a hash that disagrees with the served content.
            string update = Path.Combine(ServerData, "update");
            foreach (string[] file in files)
            {
                string path = Path.Combine(update, "client", file[0]);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, file[1]);
            }
            File.WriteAllLines(Path.Combine(update, "FileMd5.inf"), md5Lines);
        }

        private DalveLia.DalveLia StartUpdate()
        {
            return new DalveLia.DalveLia(WebSetting.Usedomain + "/api/clientUpdate/clientUpdate", null, null);
        }

        [Fact]
        public void UpdateFetchesChangedAndNewFilesAndReplacesThem()
        {
            File.WriteAllText("same.txt", "same");
            File.WriteAllText("changed.txt", "old");
            // same.txt matches locally and is skipped, changed.txt and sub/new.txt are fetched,
            // and ../outside.txt is listed but not counted, giving a NeedDownloadCount of 2.
            Publish(new[] { new[] { "same.txt", "same" }, new[] { "changed.txt", "new" }, new[] { "sub/new.txt", "brand new" }, new[] { "../outside.txt", "outside" } },
                MD5Helper.MyMD5String("same") + "|same.txt", MD5Helper.MyMD5String("new") + "|changed.txt", MD5Helper.MyMD5String("brand new") + "|sub/new.txt", MD5Helper.MyMD5String("outside") + "|../outside.txt");

            DalveLia.DalveLia updater = StartUpdate();

            Assert.Equal(2, updater.NeedDownloadCount);
            Assert.True(WaitFor(() => events.Contains("finish")));
            Assert.Contains("change", events);
            Assert.DoesNotContain("error", events);
            Assert.Equal("new", File.ReadAllText(Path.Combine("_temp", "changed.txt")));
            // The subfolder separator in sub/new.txt becomes "_dir_" in the temp file name.
            Assert.Equal("brand new", File.ReadAllText(Path.Combine("_temp", "sub_dir_new.txt")));
            Assert.False(File.Exists(Path.Combine("_temp", "same.txt")));

            updater.Replace();

            Assert.Equal("new", File.ReadAllText("changed.txt"));
            Assert.Equal("brand new", File.ReadAllText(Path.Combine("sub", "new.txt")));
            // Replace moved the old content into _bak before putting the new file in place.
            Assert.Equal("old", File.ReadAllText(Path.Combine("_bak", "changed.txt")));
            Assert.Equal("same", File.ReadAllText("same.txt"));
            // The "../" entry must never be written outside the working folder.
            Assert.False(File.Exists(Path.Combine("..", "outside.txt")));
        }

        [Fact]
        public void ReplaceThatCannotMoveAFileInReportsFailureAndKeepsTheOriginal()
        {
            File.WriteAllText("kept.txt", "old");
            Publish(new[] { new[] { "kept.txt", "new" } }, MD5Helper.MyMD5String("new") + "|kept.txt");
            DalveLia.DalveLia updater = StartUpdate();
            Assert.True(WaitFor(() => events.Contains("finish")));
            // Deleting the downloaded copy after the finish message makes Replace's move of
            // kept.txt fail.
            File.Delete(Path.Combine("_temp", "kept.txt"));

            Assert.False(updater.Replace());

            Assert.Equal("old", File.ReadAllText("kept.txt"));
            Assert.DoesNotContain(File.ReadAllLines("BoxUpdate.log"), line => line.Contains("软件更新成功"));
        }

        [Fact]
        public void FileWhoseMd5NeverMatchesEndsInErrorAfterItsRetries()
        {
            // The served content hashes differently from the listed MD5, so every attempt fails
            // verification.
            Publish(new[] { new[] { "broken.txt", "what is served" } }, MD5Helper.MyMD5String("what was published") + "|broken.txt");

            StartUpdate();

            Assert.True(WaitFor(() => events.Contains("error")));
            Assert.DoesNotContain("finish", events);
            // Each failed verification logs one retry line, so the count of those lines equals
            // DownloadFaileMaxTimes.
            Assert.Equal(DalveLia.DalveLia.DownloadFaileMaxTimes, File.ReadAllLines("BoxUpdate.log").Count(line => line.Contains("MD5不正确，重新下载")));
        }
    }
}
