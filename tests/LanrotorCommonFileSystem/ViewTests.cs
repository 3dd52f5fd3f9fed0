/*
 * Checks View as a re-rooted window onto the docs directory of a mount. Inside the view, paths
 * start at the root, and listings and lookups see only the content of docs. Files created through
 * the view land under zip/docs in the file system, and changes are reported with view paths.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lanrotor.Common.FileSystem;
using Xunit;

namespace Tests.LanrotorCommonFileSystem
{
    public class ViewTests
    {
        [Fact]
        public void ViewReRootsADirectoryWithVirtualDirectoriesAndFiles()
        {
            using (var temp = new TempFolder())
            using (var fs = FileSystem.Create())
            {
                var mount = fs.Mount(new Address(temp.Combine("archive.zip")), "zip", new MountContext());
                var docs = mount.GetOrCreateDirectory("docs");
                docs.Create();
                docs.GetOrCreateDirectory("sub").Create();
                MountTests.WriteText(docs.GetOrCreateFile("a.txt"), "A");

                using (var view = new View(fs, docs))
                {
                    var changes = new List<FileSystemChangedEventArgs>();
                    view.FileSystemChanged += (s, e) => changes.Add(e);
                    IDirectory root = view;

                    Assert.Equal(Address.Root, root.Address);
                    var sub = root.Directories.Single();
                    Assert.Equal("/sub", sub.Address.Path);
                    // The parent of a top-level entry is the view root, not docs.
                    Assert.Equal(Address.Root, sub.Parent.Address);
                    var file = root.Files.Single();
                    Assert.Equal("/a.txt", file.Address.Path);
                    Assert.Equal("A", MountTests.ReadText(file));
                    Assert.Equal("A", MountTests.ReadText(view.ResolveFile(new Address("a.txt"), ResolveFlags.None)));

                    var created = view.ResolveDirectory(new Address("sub"), ResolveFlags.None).GetOrCreateFile("b.txt");
                    Assert.Equal("/sub/b.txt", created.Address.Path);
                    MountTests.WriteText(created, "B");
                    Assert.Equal("B", MountTests.ReadText(fs.ResolveFile(new Address("zip/docs/sub/b.txt"), ResolveFlags.None)));
                    // AbsolutePathOf maps a view address back to its file system path.
                    Assert.Equal("/zip/docs/sub/b.txt", view.AbsolutePathOf(created.Address).Path);
                    // The one change caused by writing b.txt is reported with its view path.
                    Assert.Equal("/sub/b.txt", changes.Single().Address.Path);

                    // The view root itself can't be deleted through the view.
                    Assert.Throws<System.InvalidOperationException>(() => root.Delete());
                }
            }
        }
    }
}
