/*
 * Mounts a plain folder, a zip archive and an assembly's embedded resources under aliases in one
 * file system, then browses, reads, writes and deletes through the mount and through
 * alias-relative addresses. The tests also check change events, unmounting and the exception type
 * for each rejected operation. ReadText and WriteText are shared helpers, and TempFolder supplies
 * a throwaway folder that is deleted when the test ends.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Lanrotor.Common.FileSystem;
using Xunit;

namespace Tests.LanrotorCommonFileSystem
{
    public class MountTests
    {
        internal static string ReadText(IFile file)
        {
            using (var reader = new StreamReader(file.OpenRead()))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Disposing the stream ends the write, and in the zip tests that disposal is where a
        /// failure to save the archive surfaces.
        /// </summary>
        internal static void WriteText(IFile file, string text)
        {
            using (var stream = file.OpenWrite(OpenWriteFlags.Create))
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        [Fact]
        public void DirectoryMountBrowsesReadsWritesDeletesAndUnmounts()
        {
            using (var temp = new TempFolder())
            using (var fs = FileSystem.Create())
            {
                Directory.CreateDirectory(temp.Combine("docs"));
                File.WriteAllText(temp.Combine("a.txt"), "A");

                // Once mounted, entries take paths under "/data", and the file system resolves
                // them from addresses without the leading slash.
                var mount = fs.Mount(new Address(temp.Path), "data", new MountContext());
                Assert.Equal(new[] { "docs" }, mount.Directories.Select(d => d.Address.Name));
                Assert.Equal("/data/a.txt", mount.Files.Single().Address.Path);
                Assert.Equal("A", ReadText(mount.Files.Single()));

                // The returned handle does not exist on disk until Create is called on it.
                var created = mount.GetOrCreateDirectory("new");
                Assert.False(created.IsExisting);
                created.Create();
                WriteText(created.GetOrCreateFile("b.txt"), "B");
                Assert.Equal("B", File.ReadAllText(temp.Combine("new", "b.txt")));

                var resolved = fs.ResolveFile(new Address("data/new/b.txt"), ResolveFlags.None);
                Assert.Equal(1, resolved.Size);
                Assert.Equal("B", ReadText(resolved));
                // Inside a mounted directory, a missing file gives FileNotFound. After the unmount
                // below, the same kind of lookup gives DirectoryDoesNotExist because the alias
                // itself is gone.
                Assert.Equal(ExceptionType.FileNotFound,
                    Assert.Throws<FileSystemException>(() => fs.ResolveFile(new Address("data/new/c.txt"), ResolveFlags.None)).ExceptionType);

                resolved.Delete();
                Assert.False(File.Exists(temp.Combine("new", "b.txt")));
                fs.ResolveDirectory(new Address("data/docs"), ResolveFlags.None).Delete();
                Assert.False(Directory.Exists(temp.Combine("docs")));

                fs.Unmount("data");
                Assert.Empty(fs.Directories);
                Assert.Equal(ExceptionType.DirectoryDoesNotExist,
                    Assert.Throws<FileSystemException>(() => fs.ResolveFile(new Address("data/a.txt"), ResolveFlags.None)).ExceptionType);
            }
        }

        [Fact]
        public void ZipMountBrowsesReadsWritesDeletesAndUnmounts()
        {
            using (var temp = new TempFolder())
            using (var fs = FileSystem.Create())
            {
                using (var zip = ZipFile.Open(temp.Combine("archive.zip"), ZipArchiveMode.Create))
                using (var writer = new StreamWriter(zip.CreateEntry("docs/readme.txt").Open()))
                {
                    writer.Write("read me");
                }
                var changes = new System.Collections.Generic.List<FileSystemChangedEventArgs>();
                // The handler is attached after the archive is built but before it is mounted, so
                // only the changes made through the mount are recorded.
                fs.FileSystemChanged += (s, e) => changes.Add(e);

                var mount = fs.Mount(new Address(temp.Combine("archive.zip")), "zip", new MountContext());
                var docs = mount.Directories.Single();
                Assert.Equal("/zip/docs", docs.Address.Path);
                Assert.Equal("read me", ReadText(docs.Files.Single()));

                var sub = docs.GetOrCreateDirectory("sub");
                sub.Create();
                WriteText(sub.GetOrCreateFile("new.txt"), "new");
                // Creating the directory and then writing the file each raise one Created event,
                // in that order.
                Assert.Equal(new[] { "/zip/docs/sub", "/zip/docs/sub/new.txt" }, changes.Select(c => c.Address.Path));
                Assert.All(changes, c => Assert.Equal(FileSystemChangeType.Created, c.ChangeType));

                // Unmounting and mounting again shows that the new directory and file were saved
                // into the archive file itself.
                fs.Unmount("zip");
                mount = fs.Mount(new Address(temp.Combine("archive.zip")), "zip", new MountContext());
                var file = fs.ResolveFile(new Address("zip/docs/sub/new.txt"), ResolveFlags.None);
                Assert.Equal("new", ReadText(file));
                Assert.Equal(3, file.Size);

                file.Delete();
                Assert.False(file.IsExisting);
                // Deleting "docs" also removes "readme.txt" and the emptied "sub" directory, which
                // leaves the archive with no entries at all.
                fs.ResolveDirectory(new Address("zip/docs"), ResolveFlags.None).Delete();
                fs.Unmount("zip");
                using (var zip = ZipFile.OpenRead(temp.Combine("archive.zip")))
                {
                    Assert.Empty(zip.Entries);
                }
            }
        }

        [Fact]
        public void ZipDirectoryListsEveryEntryAfterOneWasFetchedByName()
        {
            using (var temp = new TempFolder())
            using (var fs = FileSystem.Create())
            {
                using (var zip = ZipFile.Open(temp.Combine("archive.zip"), ZipArchiveMode.Create))
                {
                    zip.CreateEntry("a.txt");
                    zip.CreateEntry("b.txt");
                }
                var mount = fs.Mount(new Address(temp.Combine("archive.zip")), "zip", new MountContext());
                // "a.txt" is fetched by name before any listing, and "c.txt" gets a handle but is
                // never created.
                var a = mount.GetOrCreateFile("a.txt");
                var c = mount.GetOrCreateFile("c.txt");

                // The listing must still show both entries from the archive and leave out the file
                // that was never created.
                Assert.Equal(new[] { "a.txt", "b.txt" }, mount.Files.Select(f => f.Address.Name).OrderBy(n => n));
                // The listing hands back the same instance that was fetched by name earlier.
                Assert.Same(a, mount.Files.Single(f => f.Address.Name == "a.txt"));
                // Keeps the uncreated handle alive through the listing, so the check above runs
                // while that handle is still held.
                System.GC.KeepAlive(c);
            }
        }

        [Fact]
        public void ZipWriteFailsWhenTheArchiveCannotBeSaved()
        {
            using (var temp = new TempFolder())
            using (var fs = FileSystem.Create())
            {
                // The empty archive sits in its own folder, so deleting that folder leaves nowhere
                // to save the archive.
                var folder = System.IO.Directory.CreateDirectory(temp.Combine("box")).FullName;
                var path = Path.Combine(folder, "archive.zip");
                ZipFile.Open(path, ZipArchiveMode.Create).Dispose();
                var changes = new System.Collections.Generic.List<FileSystemChangedEventArgs>();
                fs.FileSystemChanged += (s, e) => changes.Add(e);
                var mount = fs.Mount(new Address(path), "zip", new MountContext());

                var stream = mount.GetOrCreateFile("b.txt").OpenWrite(OpenWriteFlags.Create);
                stream.WriteByte(1);
                // The folder is removed while the stream is still open, so saving fails when the
                // stream is disposed. That failure surfaces as a FileSystemException, and no
                // Created event is raised.
                System.IO.Directory.Delete(folder, true);
                Assert.Throws<FileSystemException>(() => stream.Dispose());
                Assert.Empty(changes);
            }
        }

        [Fact]
        public void ResourceMountReadsEmbeddedResourcesReadOnly()
        {
            using (var fs = FileSystem.Create())
            {
                var assembly = typeof(FactAttribute).Assembly;
                // Uses the first manifest resource of the xUnit assembly, and First throws if that
                // assembly has none.
                var name = assembly.GetManifestResourceNames().First();
                // Mounting an assembly's location exposes its manifest resources as files named
                // exactly like the resources.
                var mount = fs.Mount(new Address(assembly.Location), "res", new MountContext());

                var file = mount.Files.Single(f => f.Address.Name == name);
                Assert.True(file.IsReadOnly);
                using (var expected = new StreamReader(assembly.GetManifestResourceStream(name)))
                {
                    Assert.Equal(expected.ReadToEnd(), ReadText(fs.ResolveFile(new Address("res").Join(name), ResolveFlags.None)));
                }
                Assert.Equal(ExceptionType.OperationNotSupported,
                    Assert.Throws<FileSystemException>(() => file.OpenWrite(OpenWriteFlags.Create)).ExceptionType);
            }
        }

        [Fact]
        public void MountRejectsUnknownStorageTakenAliasAndDuplicateLoader()
        {
            using (var temp = new TempFolder())
            using (var fs = FileSystem.Create())
            {
                // IsMountable rejects an archive path in a folder that does not exist and one in a
                // folder marked read-only.
                Assert.False(fs.IsMountable(new Address(temp.Combine("missing", "archive.zip"))));
                var locked = System.IO.Directory.CreateDirectory(temp.Combine("locked"));
                locked.Attributes |= FileAttributes.ReadOnly;
                Assert.False(fs.IsMountable(new Address(temp.Combine("locked", "archive.zip"))));
                // Mounting a path that no loader recognizes fails with UnknownFileSystem.
                Assert.Equal(ExceptionType.UnknownFileSystem,
                    Assert.Throws<FileSystemException>(() => fs.Mount(new Address(temp.Combine("missing", "x")), "x", new MountContext())).ExceptionType);

                // Mounting a second time under an alias already in use fails with
                // DirectoryAlreadyExists.
                fs.Mount(new Address(temp.Path), "data", new MountContext());
                Assert.Equal(ExceptionType.DirectoryAlreadyExists,
                    Assert.Throws<FileSystemException>(() => fs.Mount(new Address(temp.Path), "data", new MountContext())).ExceptionType);

                // Registering a loader whose name is already registered fails, even when it is the
                // same loader instance.
                Assert.Equal(ExceptionType.FileSystemLoaderWithSameNameAlreadyExists,
                    Assert.Throws<FileSystemException>(() => fs.RegisterFileSystemLoader(fs.FileSystemLoaders.First())).ExceptionType);
            }
        }
    }
}
