/*
 * Downloads files over HTTP with BestHTTP streaming, writing each received batch of fragments to a
 * temp file named after the URL and handing the whole file to onComplete once streaming finishes.
 * With resume on, two sidecar files beside the temp file record the expected MD5 with the content
 * length, and the bytes written so far. PreparePreDownLoad reads them so the next request asks
 * only for the remaining range. Active requests are tracked by URL so AbortDownLoad can cancel
 * them, and the response callback removes an entry on failure or completion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using BestHTTP;
using UnityEngine;
using Object = UnityEngine.Object;

public class DownLoadManager
{
    /// <summary>
    /// Byte counts for a resumed download: preValue is the length written so far, preBeginValue the
    /// length when this request began, and tottleValue the full size.
    /// </summary>
    private class PreDownLoadInfo
    {
        public PreDownLoadInfo()
        {
            Clear();
        }

        public int preValue { get; set; }
        public int preBeginValue { get; set; }
        public int tottleValue { get; set; }

        public void Clear()
        {
            preValue = 0;
            preBeginValue = 0;
            tottleValue = 0;
        }
    }

    private static DownLoadManager _instance;

    /// <summary>
    /// Keyed by URL. A second request for a URL already present is sent but not stored, so
    /// AbortDownLoad reaches only the first.
    /// </summary>
    private Dictionary<string, HTTPRequest> mDownLoading = new Dictionary<string, HTTPRequest>();

    /// <summary>
    /// Created lazily on first access, without locking.
    /// </summary>
    public static DownLoadManager Singleton
    {
        get
        {
            if (_instance == null)
            {
                _instance = new DownLoadManager();
            }
            return _instance;
        }
    }

	public HTTPRequest HttpDownLoad(string url, Action<string, byte[]> onComplete, Action<string> onFiled, Action<long, long> onDownloadProgress, string fileMD5, bool bResume = false)
	{
		string tmpFilePath = PathUtils.CombinePath(PathUtils.TempPath, PathUtils.GetFileNameFormURL(url, true));
		// Without resume, any partial temp file is discarded so the append below starts from an
		// empty file.
		if (!bResume)
		{
			FileUtils.FileDelete(tmpFilePath);
		}
        string downloadedLenFilePath = StringUtils.LinkText(tmpFilePath, "DownloadedLen");
        string tottleLenFilePath = StringUtils.LinkText(tmpFilePath, "TottleLen");
		PreDownLoadInfo downLoadInfo = new PreDownLoadInfo();
		// hasPre is true only when resume is asked for and the stored state is usable; it chooses
		// both the range request and the progress formula.
		bool hasPre = bResume;
		if (bResume)
		{
            hasPre = PreparePreDownLoad(tmpFilePath, downloadedLenFilePath, tottleLenFilePath, fileMD5, out downLoadInfo);
		}

        // 上报Log
        DownloaderManagerLog.LogDownloadStarted(url);
		// With streaming on, BestHTTP calls this callback for each batch of fragments and finally
		// with IsStreamingFinished set, so each call appends only its own batch.
		var rq = new HTTPRequest(new Uri(url), (req, resp) =>
		{
			if (resp == null || !resp.IsSuccess)
			{
				// 上报Log
				DownloaderManagerLog.LogDownloadFail(url);
				if (onFiled != null)
				{
					onFiled(url);
				}
			}
			else
			{
				List<byte[]> fragments = resp.GetStreamedFragments();
				using (FileStream fs = new FileStream(tmpFilePath, FileMode.Append))
				{
					if (bResume)
					{
						// Written once per download: the first line holds the expected MD5 and the
						// second the content-length header, which PreparePreDownLoad checks on the
						// next resume.
						if (!File.Exists(tottleLenFilePath))
						{
                            using (FileStream tottleFs = new FileStream(tottleLenFilePath, FileMode.CreateNew))
							{
								string head = resp.GetFirstHeaderValue("content-length");
                                string tottleStr = StringUtils.LinkText(fileMD5, "\n", head);
								tottleFs.Position = 0;
								byte[] tottleBuf = Encoding.UTF8.GetBytes(tottleStr);
								tottleFs.Write(tottleBuf, 0, tottleBuf.Length);
								tottleFs.Close();
								downLoadInfo.tottleValue = StringUtils.StringToInt(head);
							}
						}
						fs.Position = downLoadInfo.preValue;
					}
					if (fragments != null)
					{
						foreach (byte[] buffer in fragments)
						{
							fs.Write(buffer, 0, buffer.Length);
						}
						fs.Flush();
					}
					if (bResume)
					{
						// After each batch the temp file's length is saved as text so an
						// interrupted download can continue from it. SetLength drops any older
						// bytes left past the new text.
						using (FileStream saveFS = new FileStream(downloadedLenFilePath, FileMode.OpenOrCreate))
						{
							saveFS.Position = 0;
							byte[] strByte = Encoding.UTF8.GetBytes(fs.Length.ToString());
							saveFS.Write(strByte, 0, strByte.Length);
							saveFS.SetLength(strByte.Length);
							saveFS.Close();
							downLoadInfo.preValue = (int)fs.Length;
						}
					}
				}

				// On the last call the whole file is read into memory, then the temp file and both
				// sidecars are deleted before onComplete runs.
				if (resp.IsStreamingFinished)
				{
					byte[] fileBytes = null;
					using (FileStream fs = new FileStream(tmpFilePath, FileMode.Open))
					{
						fileBytes = new byte[fs.Length];
						fs.Read(fileBytes, 0, fileBytes.Length);
						fs.Dispose();
						fs.Close();
					}
					FileUtils.FileDelete(tmpFilePath);
					FileUtils.FileDelete(downloadedLenFilePath);
					FileUtils.FileDelete(tottleLenFilePath);
					if (fileBytes != null)
					{
						if (onComplete != null)
						{
							// 上报Log
							DownloaderManagerLog.LogDownloadComplete(url);
							onComplete(url, fileBytes);
						}
					}
					else
					{
						// 上报Log
						DownloaderManagerLog.LogDownloadFail(url);
						if (onFiled != null)
						{
							onFiled(url);
						}
					}
				}
			}

			// A request stays tracked while more fragments are still expected.
			if (resp == null || !resp.IsSuccess || resp.IsStreamingFinished)
			{
				mDownLoading.Remove(url);
			}
		});

		//Buffering Enable Streaming
		rq.UseStreaming = true;
		rq.StreamFragmentSize = 65536;
		// For a resumed request, progress is offset by the bytes already on disk and measured
		// against the stored total. For example, with 1000 bytes saved and a total of 5000,
		// receiving 500 more reports 1500 of 5000.
		rq.OnProgress = (originalRequest, downloaded, downloadLength) =>
							{
								if (onDownloadProgress != null)
								{
									if (hasPre)
									{
										if (downLoadInfo.preBeginValue > 0 && downLoadInfo.tottleValue > 0)
											onDownloadProgress(downLoadInfo.preBeginValue + downloaded, downLoadInfo.tottleValue);
									}
									else
									{
										onDownloadProgress(downloaded, downloadLength);
									}
								}
							};

		// Asks the server only for the bytes from preValue onward.
		if (hasPre)
		{
			rq.SetRangeHeader(downLoadInfo.preValue);
		}

		rq.Send();

		if (!mDownLoading.ContainsKey(url))
		{
			mDownLoading.Add(url, rq);
		}
		return rq;
	}

	/// <summary>
	/// Resume is accepted only when the temp file exists, the stored MD5 equals fileMD5 ignoring
	/// case, and both the saved length and the total are above zero. Any exception while reading
	/// counts as unusable. Otherwise all three files are deleted, preInfo is zeroed and false is
	/// returned, so the download restarts from byte zero.
	/// </summary>
	private bool PreparePreDownLoad(string tmpFilePath, string downLoadedPath, string tottlePath, string fileMD5, out PreDownLoadInfo preInfo)
	{
		preInfo = new PreDownLoadInfo();

		if (File.Exists(tmpFilePath))
		{
			try
			{
				bool sameFile;
				using (FileStream tottleFs = new FileStream(tottlePath, FileMode.OpenOrCreate))
				{
					tottleFs.Position = 0;
					StreamReader tottleSr = new StreamReader(tottleFs);
					string fileMd5 = tottleSr.ReadLine();
					sameFile = fileMd5.ToUpper() == fileMD5.ToUpper();
					if (sameFile)
					{
						string tottleSizeStr = tottleSr.ReadLine();
						preInfo.tottleValue = (!string.IsNullOrEmpty(tottleSizeStr)) ? StringUtils.StringToInt(tottleSizeStr) : 0;
					}
				}

				if (sameFile)
				{
					using (FileStream prosFS = new FileStream(downLoadedPath, FileMode.OpenOrCreate))
					{
						prosFS.Position = 0;
						StreamReader sr = new StreamReader(prosFS);
						string str = sr.ReadToEnd();
						preInfo.preBeginValue = preInfo.preValue =  (!string.IsNullOrEmpty(str)) ? StringUtils.StringToInt(str) : 0;
					}

					if (preInfo.preValue > 0 && preInfo.tottleValue > 0)
					{
						return true;
					}
				}
			}
			catch (Exception)
			{
			}
		}

        FileUtils.FileDelete(downLoadedPath);
        FileUtils.FileDelete(tottlePath);
        FileUtils.FileDelete(tmpFilePath);
        preInfo.Clear();
        return false;
    }

    /// <summary>
    /// Empties the tracking map without aborting the requests in it.
    /// </summary>
    public void Clear()
    {
        mDownLoading.Clear();
    }

    /// <summary>
    /// Returns false when the URL is not tracked; otherwise aborts the request and forgets it.
    /// </summary>
    public bool AbortDownLoad(string url)
    {
        HTTPRequest rq;
        if (!mDownLoading.TryGetValue(url, out rq)) return false;
        rq.Abort();
        return mDownLoading.Remove(url);
    }
}
