using System.IO;
using Xunit;

public unsafe class AfcArchiveStreamTests
{
    [Fact]
    public void SavedDataReadsBackAsItsOwnBlockOfTheArchive()
    {
        string file = Path.GetTempFileName();
        CafcArchive* store = Module1.ConstructCafcArchive(Module1.NativeNew<CafcArchive>(), file, true);
        AfcArchiveStream saved = new AfcArchiveStream(store);
        saved.Write(new byte[] { 1, 2, 3, 4, 5 }, 1, 3);
        // Data saved after the block: reads stop at the block's end all the same.
        new AfcArchiveStream(store).WriteByte(9);
        Module1.DestructCafcArchive(store);

        CafcArchive* load = Module1.ConstructCafcArchive(Module1.NativeNew<CafcArchive>(), file, false);
        AfcArchiveStream restored = new AfcArchiveStream(load, saved.Length);
        byte[] buffer = new byte[8];
        Assert.Equal(3, restored.Read(buffer, 0, buffer.Length));
        Assert.Equal(new byte[] { 2, 3, 4 }, new[] { buffer[0], buffer[1], buffer[2] });
        Assert.Equal(-1, restored.ReadByte());
        restored.Seek(-2, SeekOrigin.End);
        Assert.Equal(3, restored.ReadByte());
        restored.Close();
        Module1.DestructCafcArchive(load);
        File.Delete(file);
    }
}
