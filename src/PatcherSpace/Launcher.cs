/*
 * Downloads a program pack on a thread-pool task and reports progress and status through fields
 * that the caller polls. startInstall works on the LauncherConfig that init last stored. It
 * streams the response into the temp file while counting bytes, then hashes the file with MD5 and
 * deletes it on a mismatch. A failure sets the error code and status text and calls onError from
 * the worker, while getTotalProgress, getStatusText and isBusy can be read meanwhile.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace PatcherSpace
{
    public class LauncherConfig
    {
        public string resourcePath;
        public StringTable stringTable;
        public int targetVersion;
        public string packAddress;
        public string packMd5;
        public string tempDir;
    }

    /// <summary>
    /// Installs a new program version: downloads the pack into the temp dir as
    /// &lt;targetVersion&gt;.pack in the background, then checks its MD5. The platform's installer
    /// takes the checked pack from there.
    /// </summary>
    public class Launcher
    {
        public enum ErrorCode
        {
            OK = 0,
            Fail,
            NoSpace,
        }

        private static readonly Launcher s_instance = new Launcher();
        /// <summary>
        /// One HttpClient shared by every download.
        /// </summary>
        private static readonly HttpClient s_http = new HttpClient();

        private LauncherConfig m_config;
        private volatile bool m_busy = false;
        private long m_total = 0;
        private long m_done = 0;
        private volatile string m_status = string.Empty;
        private volatile ErrorCode m_error = ErrorCode.OK;

        public static Launcher instance()
        {
            return s_instance;
        }

        public void init(LauncherConfig config)
        {
            m_config = config;
            // Clears counters, error and status left by an earlier run.
            m_total = 0;
            m_done = 0;
            m_error = ErrorCode.OK;
            m_status = string.Empty;
        }

        public void startInstall(Action<Exception> onError)
        {
            // Set before the task starts, so isBusy is true as soon as this returns; the finally
            // below clears it.
            m_busy = true;
            // The task keeps this config, so a later init does not change a run in progress.
            LauncherConfig c = m_config;
            Task.Run(async () =>
            {
                try
                {
                    Directory.CreateDirectory(c.tempDir);
                    string file = Path.Combine(c.tempDir, c.targetVersion + ".pack");
                    m_status = c.stringTable["downloading"];
                    // ResponseHeadersRead lets the body stream to disk in 64 KiB chunks instead of
                    // being held in memory.
                    using (HttpResponseMessage resp = await s_http.GetAsync(c.packAddress, HttpCompletionOption.ResponseHeadersRead))
                    {
                        resp.EnsureSuccessStatusCode();
                        // Without a Content-Length the total stays 0 and getTotalProgress reports
                        // 0 throughout.
                        m_total = resp.Content.Headers.ContentLength ?? 0;
                        using (Stream src = await resp.Content.ReadAsStreamAsync())
                        using (FileStream dst = File.Create(file))
                        {
                            byte[] buf = new byte[65536];
                            int n;
                            while ((n = await src.ReadAsync(buf, 0, buf.Length)) > 0)
                            {
                                dst.Write(buf, 0, n);
                                m_done += n;
                            }
                        }
                    }
                    m_status = c.stringTable["verifying"];
                    string md5;
                    using (FileStream fs = File.OpenRead(file))
                    using (MD5 hash = MD5.Create())
                    {
                        // BitConverter gives hex pairs like AB-CD; removing the dashes gives ABCD,
                        // which is compared to packMd5 ignoring case.
                        md5 = BitConverter.ToString(hash.ComputeHash(fs)).Replace("-", string.Empty);
                    }
                    if (!string.Equals(md5, c.packMd5, StringComparison.OrdinalIgnoreCase))
                    {
                        File.Delete(file);
                        throw new InvalidDataException("pack md5 " + md5 + " is not " + c.packMd5);
                    }
                    m_status = c.stringTable["installing"];
                }
                catch (Exception e)
                {
                    // ENOSPC on Linux, ERROR_DISK_FULL on Windows.
                    bool full = e is IOException && (e.HResult == 28 || (e.HResult & 0xFFFF) == 112);
                    m_error = full ? ErrorCode.NoSpace : ErrorCode.Fail;
                    m_status = c.stringTable[full ? "no disk space" : "update failed"];
                    // Runs on the task's thread, not the caller's.
                    onError(e);
                }
                finally
                {
                    m_busy = false;
                }
            });
        }

        public bool isBusy()
        {
            return m_busy;
        }

        public double getTotalProgress()
        {
            // For example, 50 of 200 bytes gives 0.25; more bytes than the header announced still
            // caps at 1.
            return m_total > 0 ? Math.Min(1.0, (double)m_done / m_total) : 0.0;
        }

        public string getStatusText()
        {
            return m_status;
        }

        public long getUpdateTotalSize()
        {
            return m_total;
        }

        public ErrorCode getErrorCode()
        {
            return m_error;
        }

        /// <summary>Removes everything in dir but the packs of keepVersion.</summary>
        public void ClearTempDir(int keepVersion, string dir)
        {
            if (Directory.Exists(dir))
            {
                foreach (string f in Directory.GetFiles(dir))
                {
                    // Keeps names that start with the version and a dot: for 12, 12.pack stays and
                    // 120.pack is deleted. Subfolders are not touched.
                    if (!Path.GetFileName(f).StartsWith(keepVersion + "."))
                    {
                        File.Delete(f);
                    }
                }
            }
        }

        public void ClearTempDir(string dir)
        {
            if (Directory.Exists(dir))
            {
                // Deletes the folder with everything under it.
                Directory.Delete(dir, true);
            }
        }
    }
}
