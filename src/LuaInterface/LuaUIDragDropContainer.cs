/*
 * Exposes UIDragDropContainer to Lua through its reparentTarget Transform, together with get_isnil
 * and unbind. Register fills a method table, stores it as mtUIDragDropContainer and builds
 * mtpUIDragDropContainer whose __index is that table. SetMtLink must follow Register and the
 * MonoBehaviour binding: it sets mtpMonoBehaviour as the method table's metatable and publishes
 * the class table UIDragDropContainer.
 */
namespace LuaInterface
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public class LuaUIDragDropContainer
	{
		#region LuaRegion

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_reparentTarget(IntPtr L)
		{
			UIDragDropContainer OBJ = Funcs.GetObj(L, 1) as UIDragDropContainer;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// A missing target is pushed with an empty type name, and a present one with the type
			// name Transform; either way the getter reports one result.
			if (OBJ.reparentTarget == null)
			{
				LuaStatic.addGameObject2Lua(L,null,string.Empty);
			}
			else
			{
			LuaStatic.addGameObject2Lua(L,OBJ.reparentTarget,"Transform");
			}
			return 1;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int set_reparentTarget(IntPtr L)
		{
			UIDragDropContainer OBJ = Funcs.GetObj(L, 1) as UIDragDropContainer;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// nil clears reparentTarget. Any other value is cast straight to
			// UnityEngine.Transform, so a non-Transform object throws InvalidCastException.
			if (!LuaDLL.lua_isnil(L, 2))
			{
				OBJ.reparentTarget = (UnityEngine.Transform)Funcs.GetObj(L, 2);
			}
			else 
			{
				OBJ.reparentTarget = null;
			}
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_isnil(IntPtr L)
		{
			IntPtr ptr = LuaDLL.lua_touserdata(L, 1);
			UIDragDropContainer OBJ = null;
			object obj = null;
			// The address comes from slot 1 without Funcs.GetObj, so a missing entry answers true
			// instead of raising the nullobj error.
			if (objs.TryGetValue(ptr.ToInt64(), out obj))
			{
				OBJ = (UIDragDropContainer)obj;
				LuaDLL.lua_pushboolean(L, OBJ == null);
			}
			else
			{
				LuaDLL.lua_pushboolean(L, true);
			}
			return 1;
		}
		#endregion

		/// <summary>
		/// Holds the reference that LuaStatic.objs had at class initialisation, so it is the same
		/// dictionary the other bindings read.
		/// </summary>
		public static readonly Dictionary<long, object> objs = LuaStatic.objs;

		/// <summary>
		/// Each callback is stored under its C# name, and unbind goes to
		/// LuaStatic.removeGameObjectFrameCache. The final pop leaves the stack as it was on entry.
		/// </summary>
		public static void Register(IntPtr L)
		{
			LuaDLL.lua_newtable(L);
			LuaDLL.lua_pushstdcallcfunction(L, get_reparentTarget);
			LuaDLL.lua_setfield(L, -2, "get_reparentTarget");
			
			LuaDLL.lua_pushstdcallcfunction(L, set_reparentTarget);
			LuaDLL.lua_setfield(L, -2, "set_reparentTarget");
			
			LuaDLL.lua_pushstdcallcfunction(L, get_isnil);
			LuaDLL.lua_setfield(L, -2, "get_isnil");
			

			LuaDLL.lua_pushstdcallcfunction(L, LuaStatic.removeGameObjectFrameCache);
			LuaDLL.lua_setfield(L, -2, "unbind");

			LuaDLL.lua_pushvalue(L,-1);
			LuaDLL.lua_setglobal(L, "mtUIDragDropContainer");

			LuaDLL.lua_newtable(L);
			LuaDLL.lua_pushvalue(L,-2);
			LuaDLL.lua_setfield(L,-2, "__index");
			LuaDLL.lua_setglobal(L, "mtpUIDragDropContainer");

			LuaDLL.lua_pop(L, 1);
		}

		public static void SetMtLink(IntPtr L)
		{
			LuaDLL.lua_getglobal(L, "mtUIDragDropContainer");	//mt
			// With mtpMonoBehaviour as metatable, a lookup missing from mtUIDragDropContainer
			// falls back through that table's __index.
			LuaDLL.lua_getglobal(L, "mtpMonoBehaviour");		//mt mtp
			LuaDLL.lua_setmetatable(L, -2);			// mt

			LuaDLL.lua_newtable(L);         //mt table
			LuaDLL.lua_pushstring(L, "UIDragDropContainer");	//mt table "UIDragDropContainer"
			LuaDLL.lua_setfield(L, -2, "name");		//mt table
			LuaDLL.lua_pushstdcallcfunction(L, LuaStatic.GameObjectGC);
			LuaDLL.lua_setfield(L, -2, "__gc");
			

			LuaDLL.lua_newtable(L);					//mt table table
            LuaDLL.lua_getglobal(L, "createcstable");
			// pushvalue(-4) reaches three slots down each time, so createcstable receives the
			// method table, class table and fresh table.
			LuaDLL.lua_pushvalue(L, -4);	 	//  mt table table createcstable mt
		    LuaDLL.lua_pushvalue(L, -4);	 	//  mt table table createcstable mt table
		    LuaDLL.lua_pushvalue(L, -4);	 	//  mt table table createcstable mt table table
		    LuaDLL.lua_pcall(L, 3, 0, 0);							//  mt table table

			// set metatable
			LuaDLL.lua_setmetatable(L, -2);		// mt table
			// After the fresh table becomes its metatable, the class table is published as global
			// UIDragDropContainer; the pop then drops the method table.
			LuaDLL.lua_setglobal(L,"UIDragDropContainer");  // mt

			LuaDLL.lua_pop(L, 1);
		}
	}
}
