/*
 * Checks at startup whether a newer program build is on the server and, if one is, runs the
 * update. The check looks up a directory server through LANRAREL.DirClient, first by host name and
 * then by IP, and parses the version XML it returns. From that XML it stores evaluation flags, log
 * level, maintenance state and resource-update settings, and it compares the server version with
 * config/local_version.xml. After asking the player, it runs the update method chosen for this
 * channel. The coroutines are IEnumerable values chained with foreach-yield, and they return
 * results through ReturnTuple objects the caller passes in.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Security;
using System.Net;
using System.IO;
using System.Text;
using PatcherSpace;

// 程序的自动更新，通过调用‘外部’的Launcher来实现
public static class ProgramUpdate
{
    /// <summary>
    /// Shared between the download-completed callback, which fills it on a worker thread, and the
    /// coroutine that polls it each frame. Each completion sets exactly one of cancel, exception or
    /// result, and then sets done.
    /// </summary>
    private class DownloadState
    {
		public Exception exception = null; //有异常返回
		public bool cancel = false;        //被取消了
        /// <summary>
        /// Volatile so the polling loop on the main thread sees the worker's write. The callback
        /// sets it last, so the other fields are already filled when the loop reads it as true.
        /// </summary>
        public volatile bool done = false; //下载完成
        public byte[] result;              //下载的数据
    }

	// 定制的WebClient，可以添加timeout
	private class WebClientWithTimeout : WebClient
    {
        /// <summary>
        /// Milliseconds. Callers can override it through Timeout, as GetProgramVersionByUrl does
        /// with 60000.
        /// </summary>
        private int m_timeout = 100000;

        public int Timeout
        {
            get { return m_timeout; }
            set { m_timeout = value; }
        }

        /// <summary>
        /// Runs for every request this WebClient builds, including the one made by
        /// DownloadDataAsync, so the current Timeout value is copied onto each request.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest request = base.GetWebRequest(uri);
            request.Timeout = Timeout;
            return request;
        }
    }

	/// <summary>
	/// Filled by UpdateCoroutine from the server version XML. newestVersion and compatibleVersion
	/// are compared with the local integer version. The three update fields come from the
	/// &lt;update&gt; node or from the child node that matches this channel.
	/// </summary>
	public class VersionParam
    {
        public int newestVersion;
        public string newestVersionShowName;
        public string newestVersionContent;
        public int compatibleVersion;
        public string minimumResourceVersion;
        public string updateMethod;
        public string updateUrl;
        public string updateMd5;
    }
    
    /// <summary>
    /// status becomes true only when the maintenance node's status attribute is exactly "true".
    /// reason is copied as written.
    /// </summary>
    public struct MaintenanceInfo
    {
        public bool status;
        public string reason;
    }

    /// <summary>
    /// Each coroutine writes NotSuccess first. A coroutine that stops on an endless wait therefore
    /// leaves NotSuccess in place for the caller.
    /// </summary>
    public enum ProgramsUpdateRetcode
    {
        NotSuccess = 0,
        Success = 1,
        Skip = 2,
        Fail = 3
    };

    /// <summary>
    /// Set only by UpdateCoroutine while it parses the version XML. Code in this class only ever
    /// sets these two fields to true.
    /// </summary>
    static private bool m_isEvaluation = false;
    static private bool m_EvaluationUpdate = false;

    /// <summary>
    /// Reports false until UpdateCoroutine has parsed evaluation or evaluation_version.
    /// </summary>
    public static bool IsEvaluation()
    {
        return m_isEvaluation;
    }

    /// <summary>
    /// Yields one frame and ends. GetDirInfoCoroutine starts it on EntryPoint after its lookups.
    /// </summary>
    static public IEnumerator GetDirInfoLoopCoroutine(string address, int port) 
    {
        // design modify. request only once for one startup
        yield return null;
    }

    /// <summary>
    /// Clears the update panel, then asks LANRAREL.DirClient for directory info. The coroutine ends
    /// once HasGotInfo turns true or the time limits run out.
    /// </summary>
    static public IEnumerable GetDirInfoCoroutine(UIPanelUpdate updatePanel, ReturnTuple<ProgramsUpdateRetcode> result)
    {
        result.value_0 = ProgramsUpdateRetcode.NotSuccess;

        PatcherSpace.StringTable stringTable = GameUpdateManager.Instance.StringTable;
        updatePanel.sub_programTextGroup.SetActive(false);
        updatePanel.sub_resourceTextGroup.SetActive(false);
        updatePanel.sub_progress.value = 0;
        updatePanel.sub_progressText.text = string.Empty;
        updatePanel.sub_programLocalVersion.text = string.Empty;
        updatePanel.sub_programNewestVersion.text = string.Empty;
        updatePanel.sub_statusText.text = string.Empty;

        // The dir_server config must have address and port attributes. A missing attribute gives a
        // NullReferenceException and a non-numeric port gives a FormatException; neither is caught
        // here. addressip is optional.
        System.Security.SecurityElement dir_server = PlatformConfig.GetConfig("dir_server");
        string dir_server_address = dir_server.Attributes["address"].ToString();
        string dir_server_address_ip = string.Empty;
        if (dir_server.Attributes.Contains("addressip"))
        {
            dir_server_address_ip = dir_server.Attributes["addressip"].ToString();
        }
        int dir_server_port = System.Convert.ToInt32(dir_server.Attributes["port"].ToString());

        // If no directory server is configured, the method reports Success without contacting
        // anything.
        if (string.IsNullOrEmpty(dir_server_address)
            || dir_server_port == 0)
        {
            result.value_0 = ProgramsUpdateRetcode.Success;
            yield break;
        }

        updatePanel.sub_statusText.text = stringTable["checking for update"];

        //connect by dns
        bool bTimeout = false;
        LANRAREL.DirClient.RequestInfo(dir_server_address, dir_server_port);
        {
            // realtimeSinceStartup ignores Time.timeScale, so the 7.5-second limit holds while the
            // game is paused. The loop checks once per frame.
            float startWaitTime = Time.realtimeSinceStartup;
            float timeOut = 7.5f;
            while (!LANRAREL.DirClient.GetInstance().HasGotInfo())
            {
                if (Time.realtimeSinceStartup - startWaitTime > timeOut)
                {
                    Debug.LogWarning("get dir info time out with dns");
                    bTimeout = true;
                    break;
                }
                yield return null;
            }
        }
        if (LANRAREL.DirClient.GetInstance().HasGotInfo())
        { }

        //connect by ip
        if (bTimeout && dir_server_address_ip != string.Empty)
        {
            LANRAREL.DirClient.RequestInfo(dir_server_address_ip, dir_server_port);
            float startWaitTime = Time.realtimeSinceStartup;
            float timeOut = 7.5f;
            while (!LANRAREL.DirClient.GetInstance().HasGotInfo())
            {
                if (Time.realtimeSinceStartup - startWaitTime > timeOut)
                {
                    Debug.LogWarning("get dir info time out with ip");
                    break;
                }
                yield return null;
            }
            if (LANRAREL.DirClient.GetInstance().HasGotInfo())
            { }
        }

        EntryPoint.Instance.StartCoroutine(GetDirInfoLoopCoroutine(dir_server_address, dir_server_port));

        // Reported even when both attempts timed out. Callers check HasGotInfo themselves, as
        // UpdateCoroutine does.
        result.value_0 = ProgramsUpdateRetcode.Success;
    }

    // success if want to continue to check resource
    static public IEnumerable UpdateCoroutine(UIPanelUpdate updatePanel, ReturnTuple<ProgramsUpdateRetcode> result, ReturnTuple<MaintenanceInfo> maintenanceInfo)
    {
        // Both outputs are reset first. If the coroutine later stops on an endless wait, the
        // caller sees NotSuccess and no maintenance.
        result.value_0 = ProgramsUpdateRetcode.NotSuccess;

        maintenanceInfo.value_0.status = false;
        maintenanceInfo.value_0.reason = string.Empty;

        PatcherSpace.StringTable stringTable = GameUpdateManager.Instance.StringTable;
        updatePanel.sub_programTextGroup.SetActive(true);
        updatePanel.sub_resourceTextGroup.SetActive(false);
        updatePanel.sub_progress.value = 0;
        updatePanel.sub_progressText.text = string.Empty;
        updatePanel.sub_programLocalVersion.text = string.Empty;
        updatePanel.sub_programNewestVersion.text = string.Empty;
        updatePanel.sub_statusText.text = string.Empty;
        
        // get local version
        ProgramVersionInfo localVersionInfo = GetProgramCurrentVersionInfo();
        // descriptionName is shown to the player and later compared with evaluation_version. The
        // integer version is what the update decision uses.
        updatePanel.sub_programLocalVersion.text = localVersionInfo.descriptionName;
        Debug.Log(string.Format("local version: {0}", localVersionInfo.version));

        updatePanel.sub_statusText.text = stringTable["checking for update"]; // "检查版本..."


        ReturnTuple<bool, string> getVersionResult = new ReturnTuple<bool, string>();
        string newestVersionInfo = null;

        // Reuses the version string already fetched by GetDirInfoCoroutine. Otherwise the loop
        // shows an OK box and reruns the lookup until a version string arrives. Nothing but
        // success leaves the loop.
        if (LANRAREL.DirClient.GetInstance().HasGotInfo())
        {
            newestVersionInfo = LANRAREL.DirClient.GetInstance().GetVersion();
        }
        else
        {
            ReturnTuple<ProgramsUpdateRetcode> getDirInfoResult = new ReturnTuple<ProgramsUpdateRetcode>();
            while (newestVersionInfo == null)
            {
                ReturnTuple<UpdateMessageBox.MessageBoxResult> msgBoxRet = new ReturnTuple<UpdateMessageBox.MessageBoxResult>();
                foreach (var e in UpdateMessageBox.Pop(stringTable["failed to check for update. click confirm to retry"], UpdateMessageBox.MessageBoxType.OK, msgBoxRet))
                    yield return e;

                foreach (var e in GetDirInfoCoroutine(updatePanel, getDirInfoResult))
                    yield return e;

                if (getDirInfoResult.value_0 == ProgramsUpdateRetcode.Success &&
                    LANRAREL.DirClient.GetInstance().HasGotInfo())
                {
                    newestVersionInfo = LANRAREL.DirClient.GetInstance().GetVersion();
                }
            }
        }

        // parse server version
        Exception error = null;
        VersionParam versionParam = new VersionParam();
        try
        {
            // The root element carries the version attributes, and the child elements are looked
            // up by tag. A missing required attribute or child gives a NullReferenceException,
            // because the Hashtable indexer and SearchForChildByTag return null; the catch blocks
            // below handle it.
            SecurityElement versionDoc = SecurityElement.FromString(newestVersionInfo);

            Debug.LogWarning("servers: " + newestVersionInfo);

            SecurityElement verNode = versionDoc;

            // parse version
            versionParam.newestVersion = System.Convert.ToInt32(verNode.Attributes["value"].ToString());

            // TryParse turns a non-numeric compatible_version into 0. With a non-negative local
            // version, 0 never forces the update.
            int.TryParse(verNode.Attributes["compatible_version"].ToString(), out versionParam.compatibleVersion);

            if (verNode.Attributes["evaluation"] != null && verNode.Attributes["evaluation"].ToString() == "true")
            {
                m_isEvaluation = true;
            }

            // Stored on GameUpdateManager whenever it is present. It turns on evaluation mode only
            // when it matches the local description name, not the numeric version.
            if (verNode.Attributes["evaluation_version"] != null)
            {
                GameUpdateManager.Instance.EvaluationVersion = verNode.Attributes["evaluation_version"].ToString();
                if (GameUpdateManager.Instance.EvaluationVersion == localVersionInfo.descriptionName)
                {
                    m_isEvaluation = true;
                }
            }

            if (verNode.Attributes["evaluation_update"] != null && verNode.Attributes["evaluation_update"].ToString() == "true")
            {
                m_EvaluationUpdate = true;
            }

            versionParam.minimumResourceVersion = verNode.Attributes["minimum_resource_version"].ToString();

            if (verNode.Attributes["log_level"] != null)
            {
                int loglevel = System.Convert.ToInt32(verNode.Attributes["log_level"].ToString());
                // For example, log_level="3" is applied as ECLogLevel 3, "9" is ignored, and "x"
                // throws a FormatException that takes the error path.
                if (loglevel >= 0 && loglevel <= 5)
                {
                    EntryPoint.Instance.WriteLogLevel = (ECLogLevel)loglevel;
                }
            }

            if (verNode.Attributes["ios_official"] != null && verNode.Attributes["ios_official"].ToString() == "true")
            {
                EntryPoint.Instance.isiOSOfficial = true;
            }

            // parse my config channelid
            {
                // common.properties from streaming assets supplies ChannelID, which picks the
                // per-channel update entry below.
                string commonConfig = StreamingAssetHelper.ReadFileText("common.properties");
                StringReader sr = new StringReader(commonConfig);
                if (sr != null)
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {

		                // Matches only lines that begin with channel_id, and a later matching line
		                // overwrites an earlier one. The regex takes the first run of digits that
		                // ends at a word boundary, so "channel_id=7 # x" gives "7". A line with no
		                // digits gives an empty string.
		                if (line.IndexOf("channel_id") == 0)
		                {	
			                //channel_id				= 50066	
			                System.Text.RegularExpressions.Regex rx = new System.Text.RegularExpressions.Regex(@"[0-9]+\b");
			                string strInput = line;
			                EntryPoint.Instance.ChannelID = rx.Match(strInput).ToString();
		                }
	                }
                    sr.Close();
                    sr.Dispose();
                }
            }

            // parse update update， 分渠道更新的功能
            SecurityElement programUpdateNode = verNode.SearchForChildByTag("update");
            // Two layouts are accepted. A method attribute on <update> itself applies to every
            // channel. Otherwise the first child whose channel_id equals ChannelID is used. If
            // neither is found, updateMethod stays null and UpdateProgram later throws.
            if (programUpdateNode != null)
            {
                if (programUpdateNode.Attributes != null && programUpdateNode.Attributes.Contains("method"))
                {
                    versionParam.updateMethod = programUpdateNode.Attributes["method"].ToString();

                    string url = string.Empty;
                    if (programUpdateNode.Attributes.Contains("url"))
                    {
                        url = programUpdateNode.Attributes["url"].ToString();
                    }
                    versionParam.updateUrl = url;

                    if (programUpdateNode.Attributes.Contains("md5"))
                    {
                        versionParam.updateMd5 = programUpdateNode.Attributes["md5"].ToString();
                    }
                }
                else if (programUpdateNode.Children.Count > 0)
                {
                    ArrayList updateNodes = programUpdateNode.Children;
                    foreach (SecurityElement node in updateNodes)
                    {
                        // break keeps the first matching child. url defaults to an empty string,
                        // and updateMd5 stays null when md5 is absent.
                        if (node.Attributes.Contains("channel_id") && node.Attributes["channel_id"].ToString() == EntryPoint.Instance.ChannelID)
                        {
                            versionParam.updateMethod = node.Attributes["method"].ToString();

                            string url = string.Empty;
                            if (node.Attributes.Contains("url"))
                            {
                                url = node.Attributes["url"].ToString();
                            }

                            versionParam.updateUrl = url;
                            if (node.Attributes.Contains("md5"))
                            {
                                versionParam.updateMd5 = node.Attributes["md5"].ToString();
                            }
                            break;
                        }
                    }
                }
            }

            // parse newest version desc
            versionParam.newestVersionShowName = verNode.SearchForChildByTag("description").Attributes["name"].ToString();
            // The description child and both of its attributes are required. Their text is shown
            // in the update prompt.
            versionParam.newestVersionContent = verNode.SearchForChildByTag("description").Attributes["content"].ToString();
            
            // parse maintenance
            maintenanceInfo.value_0.status = verNode.SearchForChildByTag("maintenance").Attributes["status"].ToString() == "true";
            // The maintenance child and its status and reason attributes are required. A missing
            // one takes the format-error path.
            maintenanceInfo.value_0.reason = verNode.SearchForChildByTag("maintenance").Attributes["reason"].ToString();

            // parse ressource update
            GameUpdateManager.Instance.Packext = verNode.SearchForChildByTag("resource_update").Attributes["packext"].ToString();
            // In resource_update, packext, project, address, backup_address and
            // announcement_address are required. backup_ip and httpdns are copied only when
            // present.
            GameUpdateManager.Instance.Project = verNode.SearchForChildByTag("resource_update").Attributes["project"].ToString();
            GameUpdateManager.Instance.Address = verNode.SearchForChildByTag("resource_update").Attributes["address"].ToString();
            GameUpdateManager.Instance.BackupAddress = verNode.SearchForChildByTag("resource_update").Attributes["backup_address"].ToString();
            if (verNode.SearchForChildByTag("resource_update").Attributes["backup_ip"] != null)
            {
                GameUpdateManager.Instance.BackupIP = verNode.SearchForChildByTag("resource_update").Attributes["backup_ip"].ToString();
            }
            if (verNode.SearchForChildByTag("resource_update").Attributes["httpdns"] != null)
            {
                GameUpdateManager.Instance.HttpDNS = verNode.SearchForChildByTag("resource_update").Attributes["httpdns"].ToString();
            }
            GameUpdateManager.Instance.AnnouncementAddress = verNode.SearchForChildByTag("resource_update").Attributes["announcement_address"].ToString();
        }
        catch (XmlSyntaxException e)
        {
            error = e;
        }
        catch (NullReferenceException e)
        {
            error = e;
        }
        catch (FormatException e)
        {
            error = e;
        }
        catch (OverflowException e)
        {
            error = e;
        }

        // Any of the four caught exception types ends here. The coroutine shows a box with no
        // buttons, then waits float.MaxValue seconds, so it never goes on with a half-filled
        // VersionParam. Other exception types propagate to the caller.
        if (error != null)
        {
            Debug.LogWarning("version.xml has format error");
            Debug.LogException(error);

            foreach (var e in UpdateMessageBox.Pop(stringTable["update server has error"], UpdateMessageBox.MessageBoxType.None))
                yield return e;

            yield return new WaitForSeconds(float.MaxValue);
        }

        // Skip is returned before MinimumResourceVersion is set and before any version comparison.
        if (m_isEvaluation && !m_EvaluationUpdate)
        {
            result.value_0 = ProgramsUpdateRetcode.Skip;
            yield break;
        }

        // minimum_resource_version is kept as a string while parsing and converted by
        // Patcher.VersionInfo only here, outside the try block.
        GameUpdateManager.Instance.MinimumResourceVersion = 
            PatcherSpace.Patcher.VersionInfo.FromString(versionParam.minimumResourceVersion);

        // show server version
        updatePanel.sub_programNewestVersion.text = versionParam.newestVersionShowName;

        // For example, local 105 and newest 107 offer the update, while newest 105 goes to the
        // else branch.
        if (versionParam.newestVersion > localVersionInfo.version)
        {
            // When a newer build exists, ClearTempDir receives the target version. Otherwise it
            // receives only the directory.
            Launcher.instance().ClearTempDir(versionParam.newestVersion, makeLauncherTempDir());
            Debug.Log(string.Format("has new version: {0}", versionParam.newestVersion));

            // ask player update or not
            while (true)
            {
                // Repeats until the player accepts, or until a non-forced update is declined.
                ReturnTuple<bool> chooseWhetherUpdateResult = new ReturnTuple<bool>();
                string title = string.Format(stringTable["newest version is {0}"], versionParam.newestVersionShowName);
                foreach (var e in UpdateChooseBox.ChooseWhetherUpdate(title, versionParam.newestVersionContent, chooseWhetherUpdateResult))
                    yield return e;

                if (chooseWhetherUpdateResult.value_0) // confirm update, then break choose
                {
                    break;
                }
                else if (versionParam.compatibleVersion > localVersionInfo.version) // if must force update, reask whether update
                {
                    // For example, with local 105 and compatible 106, a refusal shows "must
                    // update" and then asks again. With compatible 100, the next branch ends the
                    // coroutine.
                    ReturnTuple<UpdateMessageBox.MessageBoxResult> msgBoxRet = new ReturnTuple<UpdateMessageBox.MessageBoxResult>();
                    foreach (var e in UpdateMessageBox.Pop(stringTable["must update"], UpdateMessageBox.MessageBoxType.OK, msgBoxRet))
                        yield return e;
                }
                else // return after choose whether update
                {
                    // Declining an optional update reports Success, so the caller continues with
                    // the current program.
                    result.value_0 = ProgramsUpdateRetcode.Success;
                    yield break;
                }
            }

            // update
            foreach (var e in UpdateProgram(versionParam, updatePanel, result))
                yield return e;

            // Fail reaches this check from InstallCoroutine's unsupported-platform branch. Install
            // errors raise their own dialogs inside InstallCoroutine.
            if (result.value_0 == ProgramsUpdateRetcode.Fail)
            {
                Debug.Log("UpdateCoroutine failed");
                foreach (var e in UpdateMessageBox.Pop(stringTable["update failed"], UpdateMessageBox.MessageBoxType.None))
                    yield return e;

                yield return new WaitForSeconds(float.MaxValue);
            }
        }
        else
        {
            // clear up
            Launcher.instance().ClearTempDir(makeLauncherTempDir());
        }
    }

    /// <summary>
    /// The same path is used by both ClearTempDir calls and as the launcher's tempDir, so all three
    /// refer to one directory.
    /// </summary>
    static private string makeLauncherTempDir()
    {
        return Path.Combine(EntryPoint.Instance.AssetsPath, "temp/launcher");
    }

    /// <summary>
    /// Rereads and reparses local_version.xml from streaming assets on every call. Missing
    /// attributes or parse errors propagate to the caller.
    /// </summary>
    static public int GetProgramCurrentVersion()
    {
        string localVersionXml = StreamingAssetHelper.ReadFileText(Path.Combine("config", "local_version.xml"));
        SecurityElement versionDoc = SecurityElement.FromString(localVersionXml);
        return System.Convert.ToInt32(versionDoc.Attributes["value"].ToString());
    }

    /// <summary>
    /// Reads the root value attribute as an int, plus the description child's name and content.
    /// Each call reparses the file.
    /// </summary>
    static public ProgramVersionInfo GetProgramCurrentVersionInfo()
    {
        string localVersionXml = StreamingAssetHelper.ReadFileText(Path.Combine("config", "local_version.xml"));
        SecurityElement versionDoc = SecurityElement.FromString(localVersionXml);
        return new ProgramVersionInfo(
            System.Convert.ToInt32(versionDoc.Attributes["value"].ToString()),
            versionDoc.SearchForChildByTag("description").Attributes["name"].ToString(),
            versionDoc.SearchForChildByTag("description").Attributes["content"].ToString());
    }

    /// <summary>
    /// Returns an empty string when the channelid child or its value attribute is missing.
    /// </summary>
    static public string GetJailbreakChannelID()
    {
        string localVersionXml = StreamingAssetHelper.ReadFileText(Path.Combine("config", "local_version.xml"));
        SecurityElement versionDoc = SecurityElement.FromString(localVersionXml);

        SecurityElement channelElement = versionDoc.SearchForChildByTag("channelid");
        if (channelElement == null || channelElement.Attributes["value"]==null)
        {
            return string.Empty;
        }
        return channelElement.Attributes["value"].ToString();
    }

	//
    // result: value1表示是否成功获得了版本
    //
    static private IEnumerable GetProgramNewestVersionInfo(ReturnTuple<bool, string> result)
    {
        // Starts at false, so every path except a completed download leaves it false. The throw
        // for an unknown method happens when the iterator is first advanced, not when this method
        // is called.
        result.value_0 = false;

        SecurityElement config = PlatformConfig.GetConfig("program_get_version");
        string method = config.Attributes["method"].ToString();
        if (method == "get_by_url")
        {
            foreach (var e in GetProgramVersionByUrl(config.Attributes["url"].ToString(), result))
                yield return e;
        }
        else
        {
            throw new Exception("unsupported program_get_version method: " + method);
        }
    }

	/// <summary>
	/// Downloads the version file without blocking. The callback fills a DownloadState, and this
	/// coroutine yields one frame at a time until done is true.
	/// </summary>
	static private IEnumerable GetProgramVersionByUrl(string url, ReturnTuple<bool, string> result)
    {
	    WebClientWithTimeout webClient = new WebClientWithTimeout();
	    // Overrides the class default of 100000 ms.
	    webClient.Timeout = 60000; // 60 sec
	    DownloadState downloadState = new DownloadState();
	    // This handler runs on a worker thread, so it only records the outcome. Everything else
	    // happens on the main thread after done is seen.
	    webClient.DownloadDataCompleted += delegate (object sender, DownloadDataCompletedEventArgs arg) {
			if (arg.Cancelled)
	        {
	            downloadState.cancel = true;
	        }
	        else if (arg.Error != null)
	        {
	            downloadState.exception = arg.Error;
	        }
	        else
	        {
	            downloadState.result = arg.Result;
	        }

			//running on worker thread!
	        downloadState.done = true;
         };
	    // The URL first passes through AddRandomParamToUrl. The loop then polls once per frame.
	    webClient.DownloadDataAsync(new System.Uri(PatcherSpace.Utility.AddRandomParamToUrl(url)));
	    while (!downloadState.done)
	    {
	        yield return null;
	    }

	    // Success means the download was neither cancelled nor failed. value_1 receives the bytes
	    // decoded as UTF-8.
	    if (!downloadState.cancel && downloadState.exception == null)
	    {
	        result.value_0 = true;
	        result.value_1 = Encoding.UTF8.GetString(downloadState.result);
	    }
	    else
	    {
	        UnityEngine.Debug.LogWarning("Failed to download version file: " + url);
	        if (downloadState.exception != null)
	        {
	            UnityEngine.Debug.LogWarning(downloadState.exception.ToString());
	        }
	    }
	}

    /// <summary>
    /// Dispatches on updateMethod. Only install and the two ProgramUpdateYYB coroutines can return.
    /// open_url and msg stop on an endless wait behind a message box.
    /// </summary>
    static private IEnumerable UpdateProgram(VersionParam versionParam, UIPanelUpdate updatePanel, ReturnTuple<ProgramsUpdateRetcode> result)
    {
        result.value_0 = ProgramsUpdateRetcode.NotSuccess;

        string method = versionParam.updateMethod;
        if (method == "install")
        {
            foreach (var e in InstallCoroutine(versionParam, updatePanel, result))
                yield return e;
        }
        else if (method == "open_url")
        {
            // Hands updateUrl to the platform through Application.OpenURL, then leaves a
            // buttonless box on screen.
            OpenUrl(versionParam.updateUrl);

            PatcherSpace.StringTable stringTable = GameUpdateManager.Instance.StringTable;
            foreach (var e in UpdateMessageBox.Pop(stringTable["waiting for finish update"], UpdateMessageBox.MessageBoxType.None))
                yield return e;

            yield return new WaitForSeconds(float.MaxValue);
        }
        else if (method == "yyb")
        { 
            foreach (var e in ProgramUpdateYYB.UpdateCoroutine(versionParam, updatePanel, result))
                yield return e;

        }
        else if (method == "pop_yyb")
        { 
            foreach (var e in ProgramUpdateYYB.PopYYBCoroutine(versionParam, updatePanel, result))
                yield return e;
        }
        else if (method == "msg")
        {
            // In msg mode, updateUrl holds the text to show rather than an address.
            foreach (var e in UpdateMessageBox.Pop(versionParam.updateUrl, UpdateMessageBox.MessageBoxType.None))
                yield return e;

            yield return new WaitForSeconds(float.MaxValue);
        }
        else
        {
            // A null or unknown method, including the null left when no channel matched, throws
            // when the iterator is advanced.
            throw new Exception("unsupported program_update method: " + method);
        }
    }

    static private void OpenUrl(string url)
    {
        Application.OpenURL(url);
    }

    /// <summary>
    /// Divides by 1024 until the value is below 1024, stopping at GB, and prints one decimal. For
    /// example, 5 gives "5.0 B", 1536 gives "1.5 KB", and 2^40 gives "1024.0 GB".
    /// </summary>
    static private string FormatFileSize(long size)
    {
        string[] units = new String[] { "B", "KB", "MB", "GB" };
        double currSize = size;
        int unitIndex = 0;

        while (currSize >= 1024 && unitIndex + 1 < units.Length)
        {
            ++unitIndex;
            currSize /= 1024;
        }
        return string.Format("{0:0.0} {1}", currSize, units[unitIndex]);
    }

    /// <summary>
    /// Runs the install through PatcherSpace.Launcher, mirrors its progress on the panel, and then
    /// reacts to the launcher's error code.
    /// </summary>
    static private IEnumerable InstallCoroutine(VersionParam versionParam, UIPanelUpdate updatePanel, ReturnTuple<ProgramsUpdateRetcode> result)
    {
        result.value_0 = ProgramsUpdateRetcode.NotSuccess;

        // prepare launcher
        PatcherSpace.StringTable stringTable = GameUpdateManager.Instance.StringTable;
        // Only Windows player, Windows editor and Android continue. Other platforms get an OK box,
        // and Fail is returned to UpdateCoroutine.
        if (Application.platform == RuntimePlatform.WindowsPlayer
            || Application.platform == RuntimePlatform.Android
            || Application.platform == RuntimePlatform.WindowsEditor)
        {
            // ok
        }
        else
        {
            updatePanel.sub_statusText.text = stringTable["auto update not supported"];

            foreach (var e in UpdateMessageBox.Pop(stringTable["auto update not supported, please update manually"], UpdateMessageBox.MessageBoxType.OK))
                yield return e;

            result.value_0 = ProgramsUpdateRetcode.Fail;
            yield break;
        }

        // start install
        yield return null;

        LauncherConfig launcherConfig = new LauncherConfig(); // C# 2.0 does not support C# 3.0 format initialization syntax
        launcherConfig.resourcePath = EntryPointParam.AssetsPath;
        launcherConfig.stringTable = stringTable;
        launcherConfig.targetVersion = versionParam.newestVersion;
        launcherConfig.packAddress = versionParam.updateUrl;
        launcherConfig.packMd5 = versionParam.updateMd5;
        launcherConfig.tempDir = makeLauncherTempDir();

        // The launcher singleton must receive init with the config before startInstall. The
        // callback only logs exceptions.
        Launcher launcher = PatcherSpace.Launcher.instance();
        launcher.init(launcherConfig);
        launcher.startInstall((e) =>
        {
            UnityEngine.Debug.LogException(e);
        });

        // wait
        int toFinish = 2;
        // toFinish drops on every frame where the launcher is idle and is never reset. The loop
        // therefore ends on the second idle observation, and the panel is refreshed on each of
        // those frames.
        while (toFinish > 0)
        {
            // update progress
            if(!launcher.isBusy())
            {
                toFinish--;
            }

            updatePanel.sub_progress.value = (float)launcher.getTotalProgress();
            updatePanel.sub_statusText.text = launcher.getStatusText();

            long totalUpdateSize = launcher.getUpdateTotalSize();
            if (totalUpdateSize > 0)
            {
                // For example, a total of 10485760 bytes at progress 0.25 shows "2.5 MB/10.0 MB".
                updatePanel.sub_progressText.text = FormatFileSize((long)(totalUpdateSize * launcher.getTotalProgress())) + "/" + FormatFileSize(totalUpdateSize);
            }
            else
            {
                updatePanel.sub_progressText.text = string.Empty;
            }

            yield return null;
        }

        // finish
        Launcher.ErrorCode errorCode = launcher.getErrorCode();
        bool bSuccess = errorCode == Launcher.ErrorCode.OK;
        // Success is written before the error code is examined, so failure reaches the player only
        // through the dialogs below. Codes other than OK, Fail and NoSpace return Success with no
        // dialog.
        result.value_0 = ProgramsUpdateRetcode.Success;

        if (bSuccess)
        {
            // On a successful install, the Windows player exits the game. The editor and Android
            // keep a waiting box up indefinitely.
            if (Application.platform == RuntimePlatform.WindowsPlayer)
            {
                EntryPoint.ExitGame();
            }
            else if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                foreach (var e in UpdateMessageBox.Pop(GameUpdateManager.Instance.GetString("waiting for finish install"), UpdateMessageBox.MessageBoxType.None))
                    yield return e;

                yield return new WaitForSeconds(float.MaxValue);
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                foreach (var e in UpdateMessageBox.Pop(GameUpdateManager.Instance.GetString("waiting for finish install"), UpdateMessageBox.MessageBoxType.None))
                    yield return e;

                yield return new WaitForSeconds(float.MaxValue);
            }
        }
        else if (errorCode == Launcher.ErrorCode.Fail)
        {
            foreach (var e in UpdateMessageBox.Pop(GameUpdateManager.Instance.GetString("update failed"), UpdateMessageBox.MessageBoxType.None))
                yield return e;

            yield return new WaitForSeconds(float.MaxValue);
        }
        else if (errorCode == Launcher.ErrorCode.NoSpace)
        {
            foreach (var e in UpdateMessageBox.Pop(GameUpdateManager.Instance.GetString("no disk space"), UpdateMessageBox.MessageBoxType.None))
                yield return e;

            yield return new WaitForSeconds(float.MaxValue);
        }
    }

}
