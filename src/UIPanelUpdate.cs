/*
 * Holds the update panel and the blocking dialogs used while the program checks for updates.
 * UIPanelUpdate finds its slider and labels by child path once, in Awake. UpdateMessageBox and
 * UpdateChooseBox are coroutines written as IEnumerable. Each one puts a prefab under the UI root
 * and yields null every frame until a click handler sets a captured local. It then writes a
 * ReturnTuple and destroys the box. The YYB routines chain these dialogs by re-yielding each step,
 * so the caller's coroutine stays suspended until the player acts.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>The update panel; its parts are found by name under it.</summary>
public class UIPanelUpdate : MonoBehaviour
{
    public GameObject sub_programTextGroup;
    public GameObject sub_resourceTextGroup;
    public UISlider sub_progress;
    public UILabel sub_progressText;
    public UILabel sub_programLocalVersion;
    public UILabel sub_programNewestVersion;
    public UILabel sub_statusText;

    /// <summary>
    /// Resolves each part once by its path under this object. Code such as ProgramUpdateYYB writes
    /// to sub_statusText, so the panel must have woken before it is handed to them.
    /// </summary>
    void Awake()
    {
        sub_programTextGroup = ECUnityHelper.FindChild(gameObject, "ProgramTextGroup");
        sub_resourceTextGroup = ECUnityHelper.FindChild(gameObject, "ResourceTextGroup");
        sub_progress = ECUnityHelper.FindChild(gameObject, "Progress").GetComponent<UISlider>();
        sub_progressText = ECUnityHelper.FindChild(gameObject, "ProgressText").GetComponent<UILabel>();
        sub_programLocalVersion = ECUnityHelper.FindChild(gameObject, "ProgramTextGroup/LocalVersion").GetComponent<UILabel>();
        sub_programNewestVersion = ECUnityHelper.FindChild(gameObject, "ProgramTextGroup/NewestVersion").GetComponent<UILabel>();
        sub_statusText = ECUnityHelper.FindChild(gameObject, "StatusText").GetComponent<UILabel>();
    }
}

/// <summary>A message box: OK waits for the player's click, None stays up and returns at once.</summary>
public static class UpdateMessageBox
{
    public enum MessageBoxType
    {
        OK,
        None,
    }

    public enum MessageBoxResult
    {
        None,
        OK,
    }

    /// <summary>
    /// result is optional and is only written when the box is of type OK. A None box keeps its text
    /// up with Btn_OK hidden and ends at once. Nothing here destroys it, so it stays until its
    /// owner removes it.
    /// </summary>
    public static IEnumerable Pop(string text, MessageBoxType type, ReturnTuple<MessageBoxResult> result = null)
    {
        GameObject box = NGUITools.AddChild(GUIRoot.GetUIRootObj(), Resources.Load("ui/prefab/panel_messagebox") as GameObject);
        ECUnityHelper.FindChild(box, "Text").GetComponent<UILabel>().text = text;
        GameObject ok = ECUnityHelper.FindChild(box, "Btn_OK");
        Debug.Log("message box: " + text);
        if (type == MessageBoxType.None)
        {
            ok.SetActive(false);
            yield break;
        }
        bool clicked = false;
        // UIEventListener.Get returns any listener the button already has, so this assignment
        // replaces an earlier onClick rather than adding to it.
        UIEventListener.Get(ok).onClick = delegate(GameObject go) { clicked = true; };
        while (!clicked)
        {
            yield return null;
        }
        if (result != null)
        {
            result.value_0 = MessageBoxResult.OK;
        }
        UnityEngine.Object.Destroy(box);
    }
}

/// <summary>Asks whether to update now: result true for Btn_Confirm, false for Btn_Cancel.</summary>
public static class UpdateChooseBox
{
    /// <summary>
    /// result is written unconditionally once a choice is made, so it must not be null. choice 0
    /// means still waiting, 1 means Confirm and 2 means Cancel; when both buttons are clicked in
    /// one frame, the later handler's value wins.
    /// </summary>
    public static IEnumerable ChooseWhetherUpdate(string title, string content, ReturnTuple<bool> result)
    {
        GameObject box = NGUITools.AddChild(GUIRoot.GetUIRootObj(), Resources.Load("ui/prefab/panel_choosebox") as GameObject);
        ECUnityHelper.FindChild(box, "Title").GetComponent<UILabel>().text = title;
        ECUnityHelper.FindChild(box, "Content").GetComponent<UILabel>().text = content;
        Debug.Log("choose box: " + title);
        int choice = 0;
        UIEventListener.Get(ECUnityHelper.FindChild(box, "Btn_Confirm")).onClick = delegate(GameObject go) { choice = 1; };
        UIEventListener.Get(ECUnityHelper.FindChild(box, "Btn_Cancel")).onClick = delegate(GameObject go) { choice = 2; };
        while (choice == 0)
        {
            yield return null;
        }
        result.value_0 = choice == 1;
        UnityEngine.Object.Destroy(box);
    }
}

/// <summary>
/// Updates through the app store's updater (Tencent YYB). Its SDK is not part of this port: the
/// in-place update reports it cannot run here, and the pop-up sends the player to the store page.
/// </summary>
public static class ProgramUpdateYYB
{
    public static IEnumerable UpdateCoroutine(ProgramUpdate.VersionParam versionParam, UIPanelUpdate updatePanel, ReturnTuple<ProgramUpdate.ProgramsUpdateRetcode> result)
    {
        PatcherSpace.StringTable stringTable = GameUpdateManager.Instance.StringTable;
        updatePanel.sub_statusText.text = stringTable["auto update not supported"];
        // Forwarding each element of Pop keeps this coroutine waiting, one frame at a time, until
        // the player clicks OK.
        foreach (object e in UpdateMessageBox.Pop(stringTable["auto update not supported, please update manually"], UpdateMessageBox.MessageBoxType.OK))
        {
            yield return e;
        }
        // Fail is only reported after the player has dismissed the box.
        result.value_0 = ProgramUpdate.ProgramsUpdateRetcode.Fail;
    }

    public static IEnumerable PopYYBCoroutine(ProgramUpdate.VersionParam versionParam, UIPanelUpdate updatePanel, ReturnTuple<ProgramUpdate.ProgramsUpdateRetcode> result)
    {
        PatcherSpace.StringTable stringTable = GameUpdateManager.Instance.StringTable;
        foreach (object e in UpdateMessageBox.Pop(stringTable["please update in the app store"], UpdateMessageBox.MessageBoxType.OK))
        {
            yield return e;
        }
        // After the URL opens, a buttonless box stays up and the WaitForSeconds(float.MaxValue)
        // below keeps the coroutine from finishing. As a result, result is never written and the
        // caller keeps waiting while the player updates through the store.
        Application.OpenURL(versionParam.updateUrl);
        foreach (object e in UpdateMessageBox.Pop(stringTable["waiting for finish update"], UpdateMessageBox.MessageBoxType.None))
        {
            yield return e;
        }
        yield return new WaitForSeconds(float.MaxValue);
    }
}
