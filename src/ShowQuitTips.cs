/*
 * Passes Escape presses to the Lua global OnReturnFunction: true on key-down and false on release,
 * with release checked first. ShowQuitHint calls the native showQuitTips function.
 */
using UnityEngine;
using LuaInterface;
using System.Runtime.InteropServices;

public class ShowQuitTips : MonoBehaviour {

	const string DLL_NAME = "AngelicaMobile";
	[DllImport(DLL_NAME)]
	public static extern void showQuitTips();

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if(Input.GetKeyUp(KeyCode.Escape))
			DoReturnFunction(false);
		else if(Input.GetKeyDown(KeyCode.Escape))
			DoReturnFunction(true);
	}

	private void DoReturnFunction(bool bDown)
	{
		LuaDLL.lua_getglobal(wLua.L.L, "OnReturnFunction");
		LuaDLL.lua_pushboolean(wLua.L.L, bDown);
		
		wLua.L.Call(1);
	}
	
	public void ShowQuitHint()
	{
		showQuitTips();
	}
}
