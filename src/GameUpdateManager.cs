/*
 * Runs the start-up program update as a coroutine and keeps the update texts and version answers
 * that other start-up code fills in and reads. GameUpdateManager is a lazily created singleton
 * whose constructor loads the text table through StreamingAssetHelper, so a debug base dir set
 * later does not change it. UpdateRoutine passes every step of the nested update coroutines on to
 * its own caller. PlatformConfig parses its XML once on first use and answers each tag lookup from
 * that cached tree.
 */
using System;
using System.Collections;
using System.IO;
using System.Security;
using UnityEngine;

/// <summary>
/// The start-up update: shows the update panel and runs the program update against the directory
/// server (unless NoProgramUpdate), then stops for maintenance or lets start-up go on. Holds what
/// the version answer tells about resource updates.
/// </summary>
public class GameUpdateManager
{
    private static GameUpdateManager m_instance = null;

    public static GameUpdateManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                // Created on first access, which also reads update_strings.txt; call
                // StreamingAssetHelper.SetDebugBaseDir before this if the debug copy should be
                // used.
                m_instance = new GameUpdateManager();
            }
            return m_instance;
        }
    }

    public PatcherSpace.StringTable StringTable;
    public string EvaluationVersion;
    public string Packext;
    public string Project;
    public string Address;
    public string BackupAddress;
    public string BackupIP;
    public string HttpDNS;
    public string AnnouncementAddress;
    public PatcherSpace.Patcher.VersionInfo MinimumResourceVersion;

    private GameUpdateManager()
    {
        StringTable = new PatcherSpace.StringTable(StreamingAssetHelper.ReadFileText(Path.Combine("config", "update_strings.txt")));
    }

    public string GetString(string key)
    {
        return StringTable[key];
    }

    public IEnumerable UpdateRoutine()
    {
        GameObject panelObj = NGUITools.AddChild(GUIRoot.GetUIRootObj(), Resources.Load("ui/prefab/panel_update") as GameObject);
        UIPanelUpdate panel = panelObj.GetComponent<UIPanelUpdate>();
        if (EntryPoint.Instance.NoProgramUpdate)
        {
            Debug.Log("program update: off");
        }
        else
        {
            ReturnTuple<ProgramUpdate.ProgramsUpdateRetcode> dirResult = new ReturnTuple<ProgramUpdate.ProgramsUpdateRetcode>();
            // Re-yielding each nested item lets the caller's coroutine runner wait on it;
            // dirResult and result are filled in by the nested routines while they run.
            foreach (object e in ProgramUpdate.GetDirInfoCoroutine(panel, dirResult))
            {
                yield return e;
            }

            ReturnTuple<ProgramUpdate.ProgramsUpdateRetcode> result = new ReturnTuple<ProgramUpdate.ProgramsUpdateRetcode>();
            ReturnTuple<ProgramUpdate.MaintenanceInfo> maintenance = new ReturnTuple<ProgramUpdate.MaintenanceInfo>();
            foreach (object e in ProgramUpdate.UpdateCoroutine(panel, result, maintenance))
            {
                yield return e;
            }
            Debug.Log("program update: " + result.value_0);

            if (maintenance.value_0.status)
            {
                foreach (object e in UpdateMessageBox.Pop(maintenance.value_0.reason, UpdateMessageBox.MessageBoxType.None))
                {
                    yield return e;
                }
                // In maintenance the routine stalls here for good after the message, so the panel
                // stays up and start-up never goes on.
                yield return new WaitForSeconds(float.MaxValue);
            }
        }
        // Also reached when program update is off, so the panel is created and hidden at once.
        panelObj.SetActive(false);
    }
}

/// <summary>Reads start-up files from the assets folder when there, else from StreamingAssets.</summary>
public static class StreamingAssetHelper
{
    private static string s_debugBaseDir = null;

    public static void SetDebugBaseDir(string dir)
    {
        s_debugBaseDir = dir;
    }

    public static string ReadFileText(string path)
    {
        // The debug dir wins file by file: a file missing there still comes from StreamingAssets.
        if (s_debugBaseDir != null && File.Exists(Path.Combine(s_debugBaseDir, path)))
        {
            return File.ReadAllText(Path.Combine(s_debugBaseDir, path));
        }
        return File.ReadAllText(Path.Combine(Application.streamingAssetsPath, path));
    }
}

/// <summary>Sections of config/platform_config.xml, by tag.</summary>
public static class PlatformConfig
{
    private static SecurityElement s_root = null;

    public static System.Security.SecurityElement GetConfig(string name)
    {
        if (s_root == null)
        {
            s_root = SecurityElement.FromString(StreamingAssetHelper.ReadFileText(Path.Combine("config", "platform_config.xml")));
        }
        // Looks only at direct children of the root and returns the first match, or null when no
        // child has that tag.
        return s_root.SearchForChildByTag(name);
    }
}

public class ProgramVersionInfo
{
    public int version;
    public string descriptionName;
    public string descriptionContent;

    public ProgramVersionInfo(int version, string descriptionName, string descriptionContent)
    {
        this.version = version;
        this.descriptionName = descriptionName;
        this.descriptionContent = descriptionContent;
    }
}
