/*
 * Parses the provider name in the first argument and round-trips every remaining argument through
 * both synchronous text pairs. It then runs the async compress pass and the async decompress pass
 * in turn. OnFinish only stores each pass's results and tags in static fields.
 * RunFramesUntilFinish polls those fields while pumping frames, then prints them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

/// <summary>
/// Does the engine's part: a frame loop that sets Time.deltaTime from the real time between frames
/// and calls Scheduler.Update.
/// Usage: example gzip|bzip2|zip text [text ...]
/// </summary>
public class Program
{
    private static List<string> _results;
    private static List<int>    _resultTags;

    public static void Main(string[] args)
    {
        // Case is ignored, so "gzip" selects GZip; an unknown name throws.
        SharedZlibHelper.CompressionProvider = (CompressionType)Enum.Parse(typeof(CompressionType), args[0], true);
        List<string> texts = new List<string>();
        List<int> tags = new List<int>();
        for (int i = 1; i < args.Length; ++i)
        {
            string text = args[i];
            string compressed = SharedZlibHelper.Compress(text);
            string compressedUtf8 = SharedZlibHelper.CompressToUtf8(text);
            Console.WriteLine("Compress: " + compressed + " DeCompress: " + SharedZlibHelper.DeCompress(compressed));
            Console.WriteLine("CompressToUtf8: " + compressedUtf8 + " DeCompressUtf8: " + SharedZlibHelper.DeCompressUtf8(compressedUtf8));
            texts.Add(text);
            // Tags are positions among the texts, so the first text gets tag 0.
            tags.Add(i - 1);
        }

        SharedZlibHelper helper = new SharedZlibHelper();
        helper.CompressAsync(texts, tags, OnFinish);
        RunFramesUntilFinish("CompressAsync");
        // The decompress pass gets the compress pass's results and tags, so each original text is
        // printed under its own tag.
        helper.DeCompressAsync(_results, _resultTags, OnFinish);
        RunFramesUntilFinish("DeCompressAsync");
    }

    private static void OnFinish(SharedZlibHelper helper, List<string> results, List<int> tags)
    {
        _results    = results;
        _resultTags = tags;
    }

    private static void RunFramesUntilFinish(string name)
    {
        // Clearing first makes the loop wait for the next callback; otherwise the second wait
        // would end at once on the first pass's results.
        _results = null;
        Stopwatch clock = Stopwatch.StartNew();
        double lastFrame = 0;
        while (_results == null)
        {
            Thread.Sleep(16);
            double now = clock.Elapsed.TotalSeconds;
            Time.deltaTime = (float)(now - lastFrame);
            lastFrame = now;
            Scheduler.Update();
        }
        for (int i = 0; i < _results.Count; ++i)
            Console.WriteLine(name + " tag " + _resultTags[i] + ": " + _results[i]);
    }
}
