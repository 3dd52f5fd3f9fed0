/*
 * Mounts a directory with monitoring enabled, changes files on disk, and waits for the file system
 * or a View over a subdirectory to report each change. Events are collected in blocking queues
 * because they arrive on other threads after a delay.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Lanrotor.Common.FileSystem;
using Xunit;

namespace Tests.LanrotorCommonFileSystem
{
    public class WatcherTests
    {
        [Fact]
        public void MonitoredMountReportsCreatedModifiedAndDeletedFiles()
        {
            using (var temp = new TempFolder())
            using (var fs = FileSystem.Create())
            {
                File.WriteAllText(temp.Combine("old.txt"), "old");
                File.WriteAllText(temp.Combine("gone.txt"), "gone");
                var changes = new BlockingCollection<FileSystemChangedEventArgs>();
                fs.FileSystemChanged += (s, e) => changes.Add(e);
                // Monitor = true makes the mount watch the real directory; the two files above
                // exist before watching starts.
                fs.Mount(new Address(temp.Path), "data", new MountContext { Monitor = true });

                File.WriteAllText(temp.Combine("new.txt"), "new");
                File.AppendAllText(temp.Combine("old.txt"), "er");
                File.Delete(temp.Combine("gone.txt"));

                // Changes are reported once their path has been quiet for two seconds.
                var seen = new Dictionary<string, FileSystemChangeType>();
                // Takes events until three different paths have been seen. A later event for the
                // same path overwrites the earlier one, so the last type reported for each path is
                // what gets checked.
                while (seen.Count < 3)
                {
                    FileSystemChangedEventArgs change;
                    // Each wait allows ten seconds, well beyond the quiet period. On failure the
                    // message lists the paths already seen.
                    Assert.True(changes.TryTake(out change, TimeSpan.FromSeconds(10)), "Changes missing: " + string.Join(", ", seen.Keys));
                    seen[change.Address.Path] = change.ChangeType;
                }

                // Only the Created flag is required for "new.txt", because other flags may be
                // combined with it; "old.txt" and "gone.txt" must match exactly.
                Assert.True(seen["/data/new.txt"].HasFlag(FileSystemChangeType.Created));
                Assert.Equal(FileSystemChangeType.Modified, seen["/data/old.txt"]);
                Assert.Equal(FileSystemChangeType.Deleted, seen["/data/gone.txt"]);
            }
        }

        /// <summary>
        /// The View is based on "docs", so its addresses are relative to that folder, and only
        /// changes inside it are reported.
        /// </summary>
        [Fact]
        public void AViewReportsAFileMovedInFromOutsideItsBaseAsCreated()
        {
            using (var temp = new TempFolder())
            using (var fs = FileSystem.Create())
            {
                Directory.CreateDirectory(temp.Combine("docs"));
                File.WriteAllText(temp.Combine("x.txt"), "x");
                var mount = fs.Mount(new Address(temp.Path), "data", new MountContext { Monitor = true });
                using (var view = new View(fs, mount.GetOrCreateDirectory("docs")))
                {
                    var changes = new BlockingCollection<FileSystemChangedEventArgs>();
                    view.FileSystemChanged += (s, e) => changes.Add(e);
                    // The file starts outside the view's base, so the move can only appear as a
                    // new file inside the view.
                    File.Move(temp.Combine("x.txt"), temp.Combine("docs", "x.txt"));

                    FileSystemChangedEventArgs change;
                    Assert.True(changes.TryTake(out change, TimeSpan.FromSeconds(10)));
                    // The address is rebased onto the view: "/data/docs/x.txt" becomes "/x.txt".
                    Assert.Equal("/x.txt", change.Address.Path);
                    Assert.Equal(FileSystemChangeType.Created, change.ChangeType);
                    // No earlier address is given, because the old path lies outside the view.
                    Assert.Null(change.AddressBeforeRename);
                }
            }
        }
    }
}
