/*
 * Checks that each provider round-trips bytes and shrinks repetitive input, and that decompressing
 * under another provider gives null. It also checks that both text encodings round-trip non-ASCII
 * text, and that async results reach the callback only through scheduler frames. The constructor
 * resets the static provider to GZip because some tests change it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using Xunit;

public class SharedZlibHelperTests
{
    private const string Text = "zwei drei: äöü ß €";

    public SharedZlibHelperTests()
    {
        SharedZlibHelper.CompressionProvider = CompressionType.GZip;
    }

    [Theory]
    [InlineData(CompressionType.GZip)]
    [InlineData(CompressionType.BZip2)]
    [InlineData(CompressionType.Zip)]
    public void BytesRoundTrip(CompressionType provider)
    {
        SharedZlibHelper.CompressionProvider = provider;
        // The 10000 repeated characters make the input compressible enough for the output to be
        // smaller despite format overhead.
        byte[] data = Encoding.UTF8.GetBytes(Text + new string('x', 10000));
        byte[] compressed = SharedZlibHelper.Compress(data);
        Assert.True(compressed.Length < data.Length);
        Assert.Equal(data, SharedZlibHelper.DeCompress(compressed));
    }

    [Fact]
    public void DeCompressReturnsNullForDataOfAnotherProvider()
    {
        byte[] compressed = SharedZlibHelper.Compress(Encoding.UTF8.GetBytes(Text));
        SharedZlibHelper.CompressionProvider = CompressionType.BZip2;
        // GZip data read as BZip2 yields null rather than an exception.
        Assert.Null(SharedZlibHelper.DeCompress(compressed));
    }

    [Fact]
    public void TextRoundTrips()
    {
        Assert.Equal(Text, SharedZlibHelper.DeCompress(SharedZlibHelper.Compress(Text)));
        Assert.Equal(Text, SharedZlibHelper.DeCompressUtf8(SharedZlibHelper.CompressToUtf8(Text)));
    }

    [Fact]
    public void AsyncResultsComeInOrderWithTagsOnlyWhenSchedulerUpdates()
    {
        // The empty string checks that an empty item still keeps its slot and tag.
        List<string> texts = new List<string> { "one", Text, "" };
        SharedZlibHelper helper = new SharedZlibHelper();
        List<string> results = null;
        List<int> tags = null;
        int thread = 0;
        OnSharedZlibHelperAsyncFinish onFinish = (h, r, t) =>
        {
            results = r;
            tags = t;
            thread = Thread.CurrentThread.ManagedThreadId;
        };

        helper.CompressAsync(texts, new List<int> { 7, 8, 9 }, onFinish);
        // No frames run during this sleep, so a null result shows the callback waits for
        // Scheduler.Update even once the work could be done.
        Thread.Sleep(200);
        Assert.Null(results);
        RunFramesUntil(() => results != null);
        // The callback ran on the test thread, the one pumping frames.
        Assert.Equal(Thread.CurrentThread.ManagedThreadId, thread);
        Assert.Equal(new[] { 7, 8, 9 }, tags);
        Assert.Equal(Text, SharedZlibHelper.DeCompress(results[1]));

        // An item that fails comes back as its input.
        List<string> compressed = new List<string>(results) { "not base64!" };
        results = null;
        helper.DeCompressAsync(compressed, new List<int> { 7, 8, 9, 10 }, onFinish);
        RunFramesUntil(() => results != null);
        Assert.Equal(new[] { "one", Text, "", "not base64!" }, results);
        Assert.Equal(new[] { 7, 8, 9, 10 }, tags);
    }

    private static void RunFramesUntil(System.Func<bool> done)
    {
        Stopwatch clock = Stopwatch.StartNew();
        // The 5-second cap turns a callback that never comes into a failed assertion rather than a
        // hung test.
        while (!done() && clock.ElapsedMilliseconds < 5000)
        {
            Thread.Sleep(10);
            SchedulerTests.Frames(1, 0.01f);
        }
    }
}
