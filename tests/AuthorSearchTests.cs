/*
 * Tests that adding an author lists the files whose TagLibSharp performers include that name,
 * using real WAV files under a fresh temporary root. xunit builds a new instance for each test, so
 * each test has its own root with folders one, one/sub and two, of which only one is in DirList at
 * the start; Dispose deletes the whole tree.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using AlvoTec;
using Xunit;

public class AuthorSearchTests : IDisposable
{
    private readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    private readonly FolderViewModel fvm = new FolderViewModel();

    public AuthorSearchTests()
    {
        Directory.CreateDirectory(Path.Combine(root, "one", "sub"));
        Directory.CreateDirectory(Path.Combine(root, "two"));
        fvm.DirList.Add(Path.Combine(root, "one"));
    }

    public void Dispose()
    {
        Directory.Delete(root, true);
    }

    // A 44-byte PCM WAV, tagged through TagLibSharp when an author is given.
    private string MakeWav(string name, string author)
    {
        // GetFullPath turns the forward slashes in names into the platform's separator, so these
        // paths compare equal to the full paths that the search returns.
        string path = Path.GetFullPath(Path.Combine(root, name));
        using (var w = new BinaryWriter(File.Create(path)))
        {
            // The file is 44 bytes. The RIFF size of 36 counts the bytes after its own field. The
            // byte rate of 16000 is 8000 samples a second times a 2-byte block for one 16-bit
            // channel. The data chunk is empty.
            w.Write(Ascii("RIFF")); w.Write(36); w.Write(Ascii("WAVEfmt ")); w.Write(16);
            w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
            w.Write(Ascii("data")); w.Write(0);
        }
        if (author != null)
        {
            using (TagLib.File f = TagLib.File.Create(path))
            {
                f.Tag.Performers = new[] { author };
                f.Save();
            }
        }
        return path;
    }

    private static byte[] Ascii(string text)
    {
        return System.Text.Encoding.ASCII.GetBytes(text);
    }

    private static string[] Shown(SearchedFolder sf)
    {
        // The results are sorted because the search does not return them in a fixed order.
        return sf.AuthorFolder.Select(o => o.Properties.System.ItemPathDisplay.Value).OrderBy(p => p).ToArray();
    }

    [Fact]
    public void NewAuthorListsExactlyTheFilesTaggedWithIt()
    {
        string a1 = MakeWav("one/a1.wav", "A");
        string a2 = MakeWav("one/sub/a2.wav", "A");
        MakeWav("one/b.wav", "B");
        MakeWav("one/none.wav", null);

        fvm.AddNewAuthor("A");

        SearchedFolder sf = fvm.CurrentSearchedFolder.Single();
        Assert.Equal(new[] { a1, a2 }, sf.AuthorFiles.OrderBy(p => p));
        Assert.Equal(new[] { a1, a2 }, Shown(sf));
    }

    [Fact]
    public void FolderAddedLaterIsSearchedWhenTheAuthorIsSetAgain()
    {
        string a1 = MakeWav("one/a1.wav", "A");
        string a3 = MakeWav("two/a3.wav", "A");
        fvm.AddNewAuthor("A");
        SearchedFolder sf = fvm.CurrentSearchedFolder.Single();
        Assert.Equal(new[] { a1 }, sf.AuthorFiles);

        fvm.DirList.Add(Path.Combine(root, "two"));
        // Setting the name again searches the folders that DirList holds now, which picks up a3 in
        // two.
        sf.AuthorName = "A";

        Assert.Equal(new[] { a1, a3 }, sf.AuthorFiles.OrderBy(p => p));
    }

    [Fact]
    public void GivenFilesAreKeptAndOnlyThoseInTheFoldersShown()
    {
        string b = MakeWav("one/b.wav", "B");
        string outside = MakeWav("two/a3.wav", "A");
        MakeWav("one/a1.wav", "A");
        var files = new ObservableCollection<string> { b, outside };

        fvm.AddNewAuthor("A", files);

        SearchedFolder sf = fvm.CurrentSearchedFolder.Single();
        Assert.Same(files, sf.AuthorFiles);
        // When files are given, AuthorFiles is that same collection. The shown list holds only the
        // given files that lie inside DirList: it includes b, whose tag is B, and leaves out a1.
        Assert.Equal(new[] { b }, Shown(sf));
    }
}
