/*************************************************************************************

Warning: This helper class have a resource dependency:
	http://www.icsharpcode.net/opensource/sharpziplib/
Need you add the resource folder and copy related dlls to the project folder.

*************************************************************************************/

using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Threading;

using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.BZip2;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.Zip;

/// <summary>
/// Compresses and decompresses byte arrays and Base64 strings in the format chosen by
/// CompressionProvider. It also processes lists of strings on a worker thread and reports the
/// results through a callback that is delivered from Scheduler.Update.
/// </summary>
public class SharedZlibHelper
{
    /// <summary>
    /// Read on every call in both directions, so data must be decompressed with the same setting it
    /// was compressed with.
    /// </summary>
    public static CompressionType CompressionProvider = CompressionType.GZip;
    
    /// <summary>
    /// Job state is shared between the worker thread, which fills _stringsHandled and then sets
    /// _isFinish, and OnTickCompress, which reads it; each instance holds one job at a time.
    /// </summary>
    private List<int>                       _tags;
    private OnSharedZlibHelperAsyncFinish   _onHandleFinish;
    private bool                            _isFinish = false;
    private List<string>                    _stringsToHandle;
    private List<string>                    _stringsHandled;
    
    public static Byte[] Compress(Byte[] bytesToCompress)
    {
        MemoryStream ms = new MemoryStream();
        Stream s = OutputStream(ms);
        s.Write(bytesToCompress, 0, bytesToCompress.Length);
        // Closing finishes the compressed stream by writing its trailing data;
        // MemoryStream.ToArray still returns the bytes after the stream is closed.
        s.Close();
        return ms.ToArray();
    }
   
    public static string Compress(string stringToCompress)
    {
        // Uses Encoding.Default, so the text must be decoded with DeCompress rather than
        // DeCompressUtf8; Base64 gives four characters for every three compressed bytes.
        return Convert.ToBase64String(CompressToByte(stringToCompress));
    }
    
    public static string CompressToUtf8(string stringToCompress)
    {
        try
        {
            return Convert.ToBase64String(CompressToByteUtf8(stringToCompress));
        }
        catch
        {
            // If the UTF-8 path throws, the result is built from Encoding.Default bytes instead,
            // so the compressed text may not be UTF-8 underneath.
            return Compress(stringToCompress);
        }
    }

    public void CompressAsync(  List<String>                            stringsToCompress,
                                List<int>                               tags,
                                OnSharedZlibHelperAsyncFinish           callback)
    {
        // A call made before the previous callback has fired replaces that job's callback, inputs
        // and tags.
        _onHandleFinish         = callback;
        _stringsToHandle        = stringsToCompress;
        _tags                   = tags;
        _isFinish               = false;
        // The tick is queued before the thread starts; it begins running at the next
        // Scheduler.Update and does nothing until _isFinish is set.
        Scheduler.Schedule(       new SchedulerFun(OnTickCompress));
        Thread thread           = new Thread(new ThreadStart(DoCompress));
        thread.Start();
    }
    
    public void CompressUtf8Async(  List<String>                            stringsToCompress,
                                    List<int>                               tags,
                                    OnSharedZlibHelperAsyncFinish           callback)
    {
        _onHandleFinish         = callback;
        _stringsToHandle        = stringsToCompress;
        _tags                   = tags;
        _isFinish               = false;
        Scheduler.Schedule(       new SchedulerFun(OnTickCompress));
        Thread thread           = new Thread(new ThreadStart(DoCompressUtf8));
        thread.Start();
    }
    
    private void OnTickCompress(float t)
    {
        // Runs on whichever thread calls Scheduler.Update, so the callback is not invoked on the
        // worker thread.
        if (_isFinish)
        {
            if (null != _onHandleFinish)
            {
                _onHandleFinish(
                                    this, 
                                    _stringsHandled,
                                    _tags);
                // Cleared so the callback fires once, because UnSchedule only takes effect at the
                // next Update and the entry may tick again before then.
                _onHandleFinish     = null;
            }
            // A fresh delegate over the same method equals the scheduled one, so it matches the
            // dictionary key.
            Scheduler.UnSchedule(new SchedulerFun(OnTickCompress));
        }
    }
    
    private void DoCompress()
    {
        _stringsHandled = new List<string>(_stringsToHandle.Count);
        for (int i = 0; i < _stringsToHandle.Count; ++i)
        {
            try
            {
                // On failure the input string is kept as is, so the output has the same count and
                // order as the input and lines up with _tags by index.
                _stringsHandled.Add(Compress(_stringsToHandle[i]));
            }
            catch
            {
                _stringsHandled.Add(_stringsToHandle[i]);
            }
        }
        
        // Set only after the list is complete, so the tick does not act on a partial result.
        _isFinish = true;
    }
    
    private void DoCompressUtf8()
    {
        _stringsHandled = new List<string>(_stringsToHandle.Count);
        for (int i = 0; i < _stringsToHandle.Count; ++i)
        {
            try
            {
                _stringsHandled.Add(CompressToUtf8(_stringsToHandle[i]));
            }
            catch
            {
                _stringsHandled.Add(_stringsToHandle[i]);
            }
        }
        
        _isFinish = true;
    }
    
    public static Byte[] CompressToByte(string stringToCompress)
    {
        return Compress(Encoding.Default.GetBytes(stringToCompress));
    }
    
    public static Byte[] CompressToByteUtf8(string stringToCompress)
    {
        return Compress(Encoding.UTF8.GetBytes(stringToCompress));
    }

    public static string DeCompress(string stringToDecompress)
    {
        string afterData = string.Empty;
        if (stringToDecompress == null)
        {
            // A null input throws instead of returning a value; when called from DoDeCompress, the
            // exception is caught and the original entry is kept.
            throw new ArgumentNullException("stringToDecompress", "You tried to use an empty string");
        }
        try
        {
            // Surrounding whitespace is trimmed before Base64 decoding; invalid Base64 raises
            // FormatException, which this method does not catch.
            byte[] preData      = Convert.FromBase64String(stringToDecompress.Trim());
            afterData           = Encoding.Default.GetString(DeCompress(preData));
        }
        catch (NullReferenceException ex) 
        {
            return ex.Message;
        }
        return afterData;
    }
    
    public static string DeCompressUtf8(string stringToDecompress)
    {
        string afterData = string.Empty;
        if (stringToDecompress == null)
        {
            throw new ArgumentNullException("stringToDecompress", "You tried to use an empty string");
        }
        try
        {
            byte[] preData      = Convert.FromBase64String(stringToDecompress.Trim());
            afterData           = Encoding.UTF8.GetString(DeCompress(preData));
        }
        catch (NullReferenceException)
        {
            // Retries the whole input with Encoding.Default decoding.
            return DeCompress(stringToDecompress);
        }
        
        return afterData;
    }
   
    /// <summary>
    /// Uses the same tick and delivery path as the compress calls; only the worker method differs.
    /// </summary>
    public void DeCompressAsync(  List<String>                            stringsToDecompress,
                                  List<int>                               tags,
                                  OnSharedZlibHelperAsyncFinish           callback)
    {
        _onHandleFinish               = callback;
        _stringsToHandle                = stringsToDecompress;
        _tags                           = tags;
        _isFinish                       = false;
        Scheduler.Schedule(             new SchedulerFun(OnTickCompress));
        Thread thread                   = new Thread(new ThreadStart(DoDeCompress));
        thread.Start();
    }
    
    /// <summary>
    /// Applies the same per-item fallback as DoCompress, so entries that cannot be decompressed
    /// come back unchanged.
    /// </summary>
    private void DoDeCompress()
    {
        _stringsHandled = new List<string>(_stringsToHandle.Count);
        for (int i = 0; i < _stringsToHandle.Count; ++i)
        {
            try
            {
                _stringsHandled.Add(DeCompress(_stringsToHandle[i]));
            }
            catch
            {
                _stringsHandled.Add(_stringsToHandle[i]);
            }
        }
        _isFinish = true;
    }
    
    public static byte[] DeCompress(Byte[] bytesToDecompress)
    {      
        try
        {
            // Output is copied in 4096-byte chunks until Read returns 0, so the decompressed size
            // need not be known in advance.
            Byte[] writeData = new Byte[4096];
            
            Stream s = InputStream(new MemoryStream(bytesToDecompress));
            MemoryStream ms = new MemoryStream();
            while (true)
            {
                int size = s.Read(writeData, 0, writeData.Length);
                if (size > 0)
                {
                    ms.Write(writeData, 0, size);
                }
                else
                {
                    break;
                }
            }
            
            s.Close();
            Byte[]  byteReturn = ms.ToArray();
            ms.Close();
            return byteReturn;
        }
        catch
        {
            // Any exception while reading is turned into a null result rather than propagated.
            return null;
        }
    }

    
    private static Stream OutputStream(Stream baseStream)
    {
        switch (CompressionProvider)
        {
            case CompressionType.BZip2:
                return new BZip2OutputStream(baseStream);
            
            case CompressionType.GZip:
                return new GZipOutputStream(baseStream);
            
            case CompressionType.Zip:
                // Zip output holds a single entry named data, and InputStream reads back only the
                // first entry.
                ZipOutputStream zipOutputStream = new ZipOutputStream(baseStream);
                zipOutputStream.PutNextEntry(new ZipEntry("data"));
                return zipOutputStream;
            
            default:
                // Any other CompressionType value falls back to GZip, matching InputStream.
                return new GZipOutputStream(baseStream);
        }
    }
    
    private static Stream InputStream(Stream inputStream)
    {
        switch (CompressionProvider)
        {
            case CompressionType.BZip2:
                return new BZip2InputStream(inputStream);
            
            case CompressionType.GZip:
                return new GZipInputStream(inputStream);
                
            case CompressionType.Zip:
                ZipInputStream zipInputStream = new ZipInputStream(inputStream);
                // Moves to the first entry so that reads return its contents.
                zipInputStream.GetNextEntry();
                return zipInputStream;
            
            default:
                return new GZipInputStream(inputStream);
        }
    }
}
