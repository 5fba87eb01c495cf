/*
 * Checks the test-report writer. Passed, failed and message lines go to its stream in a fixed text
 * form. Null arguments, or a writer with no stream, throw. A clone shares the owner's stream, but
 * only the owner closes it. Owner and clone can write from two threads without mixing their lines.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;

public class TpiTestObjectTests
{
    [Fact]
    public void ReportsAreWrittenToTheOutputStream()
    {
        var stream = new MemoryStream();
        // The last constructor argument appears in each pass and fail line as the test number,
        // here "Test 3".
        var test = new TpiTestObject(stream, typeof(string), 3);

        test.Passed("cell", "1", "1");
        test.Failed("cell", "1", "2");
        test.Message("cell", "note");
        test.Dispose();

        Assert.Equal("Passed: cell Test 3: Expected: 1 Actual: 1\r\nFAILED: cell Test 3: Expected: 1 Actual: 2\r\nMESSAGE: cell: note\r\n",
            Encoding.UTF8.GetString(stream.ToArray()).Replace(Environment.NewLine, "\r\n"));
    }

    [Fact]
    public void ReportingWithoutStreamOrArgumentThrows()
    {
        var test = new TpiTestObject(new MemoryStream(), null);

        // A null expected value throws rather than being written.
        Assert.Throws<ArgumentNullException>(() => test.Passed("cell", null, "1"));
        // An instance made with no arguments has no stream, so reporting through it throws.
        Assert.Throws<ArgumentNullException>(() => new TpiTestObject().Message("text"));
    }

    [Fact]
    public void OnlyTheOwnerClosesTheSharedStream()
    {
        var stream = new MemoryStream();
        var owner = new TpiTestObject(stream, null);
        var clone = (TpiTestObject)owner.Clone();

        // Disposing the clone leaves the shared stream open, so the owner can keep writing.
        clone.Dispose();
        Assert.True(stream.CanWrite);
        owner.Message("still open");

        owner.Dispose();
        Assert.False(stream.CanWrite);
    }

    [Fact]
    public void AnOwnerAndItsCloneReportFromTwoThreadsALineAtATime()
    {
        var stream = new MemoryStream();
        var owner = new TpiTestObject(stream, null);
        var clone = (TpiTestObject)owner.Clone();

        // The counts below hold only if every report is written as a whole line, never split by
        // the other thread.
        Parallel.Invoke(
            () => { for (int i = 0; i < 100000; i++) owner.Message("owner", "a"); },
            () => { for (int i = 0; i < 100000; i++) clone.Message("clone", "b"); });
        owner.Dispose();

        string[] lines = Encoding.UTF8.GetString(stream.ToArray()).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
        Assert.Equal(100000, lines.Count(l => l == "MESSAGE: owner: a"));
        Assert.Equal(100000, lines.Count(l => l == "MESSAGE: clone: b"));
    }
}
