/*
 * Exposes UIDragCamera to Lua through one reference field, draggableCamera, plus get_isnil and
 * unbind. Register fills a method table, publishes it as mtUIDragCamera and builds mtpUIDragCamera
 * with __index pointing at it. SetMtLink runs afterwards, chains the method table to
 * mtpMonoBehaviour and publishes the class table UIDragCamera.
 */
namespace LuaInterface
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public class LuaUIDragCamera
	{
		#region LuaRegion

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_draggableCamera(IntPtr L)
		{
			UIDragCamera OBJ = Funcs.GetObj(L, 1) as UIDragCamera;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// A null field still goes through addGameObject2Lua, with an empty type name, so the
			// getter reports one result either way.
			if (OBJ.draggableCamera == null)
			{
				LuaStatic.addGameObject2Lua(L,null,string.Empty);
			}
			else
			{
			LuaStatic.addGameObject2Lua(L,OBJ.draggableCamera,"UIDraggableCamera");
			}
			return 1;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int set_draggableCamera(IntPtr L)
		{
			UIDragCamera OBJ = Funcs.GetObj(L, 1) as UIDragCamera;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// nil in slot 2 clears the field. Any other value is fetched with Funcs.GetObj and
			// cast directly, so an object of another type makes the cast throw rather than yield
			// null as the as cast on slot 1 does.
			if (!LuaDLL.lua_isnil(L, 2))
			{
				OBJ.draggableCamera = (UIDraggableCamera)Funcs.GetObj(L, 2);
			}
			else 
			{
				OBJ.draggableCamera = null;
			}
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_isnil(IntPtr L)
		{
			IntPtr ptr = LuaDLL.lua_touserdata(L, 1);
			UIDragCamera OBJ = null;
			object obj = null;
			// This looks up the raw userdata address in the shared objs dictionary. It answers
			// true for a missing entry or a null-equal one instead of raising.
			if (objs.TryGetValue(ptr.ToInt64(), out obj))
			{
				OBJ = (UIDragCamera)obj;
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
		/// Holds the reference that LuaStatic.objs had when this class was initialised.
		/// </summary>
		public static readonly Dictionary<long, object> objs = LuaStatic.objs;

		/// <summary>
		/// The method table is pushed, filled, linked into mtUIDragCamera and mtpUIDragCamera, then
		/// popped, leaving the stack unchanged.
		/// </summary>
		public static void Register(IntPtr L)
		{
			LuaDLL.lua_newtable(L);
			LuaDLL.lua_pushstdcallcfunction(L, get_draggableCamera);
			LuaDLL.lua_setfield(L, -2, "get_draggableCamera");
			
			LuaDLL.lua_pushstdcallcfunction(L, set_draggableCamera);
			LuaDLL.lua_setfield(L, -2, "set_draggableCamera");
			
			LuaDLL.lua_pushstdcallcfunction(L, get_isnil);
			LuaDLL.lua_setfield(L, -2, "get_isnil");
			

			LuaDLL.lua_pushstdcallcfunction(L, LuaStatic.removeGameObjectFrameCache);
			LuaDLL.lua_setfield(L, -2, "unbind");

			LuaDLL.lua_pushvalue(L,-1);
			LuaDLL.lua_setglobal(L, "mtUIDragCamera");

			LuaDLL.lua_newtable(L);
			LuaDLL.lua_pushvalue(L,-2);
			LuaDLL.lua_setfield(L,-2, "__index");
			LuaDLL.lua_setglobal(L, "mtpUIDragCamera");

			LuaDLL.lua_pop(L, 1);
		}

		public static void SetMtLink(IntPtr L)
		{
			LuaDLL.lua_getglobal(L, "mtUIDragCamera");	//mt
			// mtpMonoBehaviour must already exist. Once it is the metatable, names missing from
			// mtUIDragCamera are looked up through its __index.
			LuaDLL.lua_getglobal(L, "mtpMonoBehaviour");		//mt mtp
			LuaDLL.lua_setmetatable(L, -2);			// mt

			LuaDLL.lua_newtable(L);         //mt table
			LuaDLL.lua_pushstring(L, "UIDragCamera");	//mt table "UIDragCamera"
			LuaDLL.lua_setfield(L, -2, "name");		//mt table
			LuaDLL.lua_pushstdcallcfunction(L, LuaStatic.GameObjectGC);
			LuaDLL.lua_setfield(L, -2, "__gc");
			

			LuaDLL.lua_newtable(L);					//mt table table
            LuaDLL.lua_getglobal(L, "createcstable");
			// The three pushvalue(-4) calls hand createcstable the method table, the class table
			// and the fresh table, in that order.
			LuaDLL.lua_pushvalue(L, -4);	 	//  mt table table createcstable mt
		    LuaDLL.lua_pushvalue(L, -4);	 	//  mt table table createcstable mt table
		    LuaDLL.lua_pushvalue(L, -4);	 	//  mt table table createcstable mt table table
		    LuaDLL.lua_pcall(L, 3, 0, 0);							//  mt table table

			// set metatable
			LuaDLL.lua_setmetatable(L, -2);		// mt table
			// The class table, now carrying the fresh table as metatable, becomes global
			// UIDragCamera; the pop then removes mtUIDragCamera.
			LuaDLL.lua_setglobal(L,"UIDragCamera");  // mt

			LuaDLL.lua_pop(L, 1);
		}
	}
}
