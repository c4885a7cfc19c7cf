/*
 * Exposes the UIDanMu component to Lua. Each static callback reads its target from stack slot 1,
 * forwards a field read, a field write or a method call, and returns how many values it left on
 * the stack. Register gathers the callbacks into one method table, publishes it as global
 * mtUIDanMu, and builds mtpUIDanMu, a table whose __index is that method table. SetMtLink must run
 * after Register and after the MonoBehaviour binding has defined mtpMonoBehaviour. It chains
 * mtUIDanMu to that table and publishes the global class table UIDanMu.
 */
namespace LuaInterface
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public class LuaUIDanMu
	{
		#region LuaRegion

		/// <summary>
		/// Every accessor below has the same shape. The UIDanMu comes from slot 1, which is self
		/// when Lua uses colon syntax, and the value goes to or comes from slot 2. The return value
		/// is the count of results pushed: 1 for getters and 0 for setters. maxLimit is pushed as a
		/// Lua integer.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_maxLimit(IntPtr L)
		{
			// The as cast turns both a missing object and an object of another type into null, so
			// both take the error branch.
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				// lua_error raises a Lua error from the top of the stack; the return 1 after it
				// only satisfies the C# signature.
				LuaDLL.lua_error(L);
				return 1;
			}
			LuaDLL.lua_pushinteger(L,OBJ.maxLimit);
			return 1;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int set_maxLimit(IntPtr L)
		{
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// lua_tointeger yields 0 when slot 2 holds nothing convertible to a number, so calling
			// set_maxLimit with nil stores 0 rather than failing.
			OBJ.maxLimit = LuaDLL.lua_tointeger(L, 2);
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_gapX(IntPtr L)
		{
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			LuaDLL.lua_pushinteger(L,OBJ.gapX);
			return 1;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int set_gapX(IntPtr L)
		{
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// gapX and gapY take the same integer path; neither setter checks for negative values.
			OBJ.gapX = LuaDLL.lua_tointeger(L, 2);
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_gapY(IntPtr L)
		{
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			LuaDLL.lua_pushinteger(L,OBJ.gapY);
			return 1;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int set_gapY(IntPtr L)
		{
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			OBJ.gapY = LuaDLL.lua_tointeger(L, 2);
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_duration(IntPtr L)
		{
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// The float field widens to a Lua double, so a duration stored as 0.1f reads back in
			// Lua as about 0.100000001490116, not 0.1.
			LuaDLL.lua_pushnumber(L,OBJ.duration);
			return 1;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int set_duration(IntPtr L)
		{
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// The Lua double narrows to Single here. A non-numeric argument becomes 0, and no
			// range check is made, so a negative duration is stored as given.
			OBJ.duration = (System.Single)LuaDLL.lua_tonumber(L, 2);
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_topYRatio(IntPtr L)
		{
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			LuaDLL.lua_pushnumber(L,OBJ.topYRatio);
			return 1;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int set_topYRatio(IntPtr L)
		{
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// Only a cast is applied: the setter does not compare topYRatio with bottomYRatio or
			// clamp it to any range.
			OBJ.topYRatio = (System.Single)LuaDLL.lua_tonumber(L, 2);
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_bottomYRatio(IntPtr L)
		{
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			LuaDLL.lua_pushnumber(L,OBJ.bottomYRatio);
			return 1;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int set_bottomYRatio(IntPtr L)
		{
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			OBJ.bottomYRatio = (System.Single)LuaDLL.lua_tonumber(L, 2);
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_clearCacheAfter(IntPtr L)
		{
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// clearCacheAfter uses the same float-to-double read as duration.
			LuaDLL.lua_pushnumber(L,OBJ.clearCacheAfter);
			return 1;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int set_clearCacheAfter(IntPtr L)
		{
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			OBJ.clearCacheAfter = (System.Single)LuaDLL.lua_tonumber(L, 2);
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_fixedSpeed(IntPtr L)
		{
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// fixedSpeed crosses as a Lua boolean, so Lua code tests it directly rather than
			// comparing it with 0 or 1.
			LuaDLL.lua_pushboolean(L,OBJ.fixedSpeed);
			return 1;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int set_fixedSpeed(IntPtr L)
		{
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// Lua truthiness applies: only nil and false become false, so passing 0 or a table
			// sets fixedSpeed to true.
			OBJ.fixedSpeed = (LuaDLL.lua_toboolean(L, 2));
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_speed(IntPtr L)
		{
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			LuaDLL.lua_pushnumber(L,OBJ.speed);
			return 1;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int set_speed(IntPtr L)
		{
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// speed is written on its own whatever fixedSpeed holds; the wrapper imposes no order
			// or dependency between these two setters.
			OBJ.speed = (System.Single)LuaDLL.lua_tonumber(L, 2);
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_maxTime(IntPtr L)
		{
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			LuaDLL.lua_pushnumber(L,OBJ.maxTime);
			return 1;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int set_maxTime(IntPtr L)
		{
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// No check keeps minTime at or below maxTime; each of these two setters writes only
			// its own field.
			OBJ.maxTime = (System.Single)LuaDLL.lua_tonumber(L, 2);
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_minTime(IntPtr L)
		{
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			LuaDLL.lua_pushnumber(L,OBJ.minTime);
			return 1;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int set_minTime(IntPtr L)
		{
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			OBJ.minTime = (System.Single)LuaDLL.lua_tonumber(L, 2);
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_center(IntPtr L)
		{
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			LuaDLL.lua_pushboolean(L,OBJ.center);
			return 1;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int set_center(IntPtr L)
		{
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// The same truthiness rule as fixedSpeed applies, so calling set_center with slot 2
			// omitted reads nil and sets center to false.
			OBJ.center = (LuaDLL.lua_toboolean(L, 2));
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_skipFrame(IntPtr L)
		{
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// skipFrame is pushed as a Lua integer.
			LuaDLL.lua_pushinteger(L,OBJ.skipFrame);
			return 1;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int set_skipFrame(IntPtr L)
		{
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// Values beyond Int32 range are truncated by lua_tointeger instead of being rejected.
			OBJ.skipFrame = LuaDLL.lua_tointeger(L, 2);
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int sendMsg(IntPtr L)
		{
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			System.String arg0=null;
            // lua_tostring returns strings as they are and converts a number in place on the
            // stack, so sendMsg(42) sends the text 42. Other values pass through with no check
            // here.
            arg0 = LuaDLL.lua_tostring(L, 2);
			OBJ.sendMsg(arg0);
			return 0;
		}

		/// <summary>
		/// clearCache, clearMsg and clearScreen take only self and push nothing, hence each returns
		/// 0.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int clearCache(IntPtr L)
		{
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			OBJ.clearCache();
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int clearMsg(IntPtr L)
		{
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			OBJ.clearMsg();
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int clearScreen(IntPtr L)
		{
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			OBJ.clearScreen();
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int msgCount(IntPtr L)
		{
			UIDanMu OBJ = Funcs.GetObj(L, 1) as UIDanMu;
			if (OBJ == null)
			{
				LuaStatic.traceback(L, "nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// The count from UIDanMu.msgCount is pushed as a Lua integer, one result.
			var res = OBJ.msgCount();
			LuaDLL.lua_pushinteger(L, res);
			return 1;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_isnil(IntPtr L)
		{
			// get_isnil skips Funcs.GetObj and the nullobj error. It looks up the raw userdata
			// address from slot 1 in the shared objs dictionary, so it can answer for a missing
			// object instead of raising.
			IntPtr ptr = LuaDLL.lua_touserdata(L, 1);
			UIDanMu OBJ = null;
			object obj = null;
			// The result is true when the address has no entry, or when the stored entry compares
			// equal to null through the UIDanMu-typed reference.
			if (objs.TryGetValue(ptr.ToInt64(), out obj))
			{
				OBJ = (UIDanMu)obj;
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
		/// Holds the reference that LuaStatic.objs had when this class was initialised, so both
		/// names reach one dictionary.
		/// </summary>
		public static readonly Dictionary<long, object> objs = LuaStatic.objs;

		/// <summary>
		/// Each pushstdcallcfunction and setfield pair stores a callback, keyed by its C# name,
		/// into the method table at -2 and pops it. The whole method leaves the Lua stack as it
		/// found it.
		/// </summary>
		public static void Register(IntPtr L)
		{
			LuaDLL.lua_newtable(L);
			LuaDLL.lua_pushstdcallcfunction(L, get_maxLimit);
			LuaDLL.lua_setfield(L, -2, "get_maxLimit");
			
			LuaDLL.lua_pushstdcallcfunction(L, set_maxLimit);
			LuaDLL.lua_setfield(L, -2, "set_maxLimit");
			
			LuaDLL.lua_pushstdcallcfunction(L, get_gapX);
			LuaDLL.lua_setfield(L, -2, "get_gapX");
			
			LuaDLL.lua_pushstdcallcfunction(L, set_gapX);
			LuaDLL.lua_setfield(L, -2, "set_gapX");
			
			LuaDLL.lua_pushstdcallcfunction(L, get_gapY);
			LuaDLL.lua_setfield(L, -2, "get_gapY");
			
			LuaDLL.lua_pushstdcallcfunction(L, set_gapY);
			LuaDLL.lua_setfield(L, -2, "set_gapY");
			
			LuaDLL.lua_pushstdcallcfunction(L, get_duration);
			LuaDLL.lua_setfield(L, -2, "get_duration");
			
			LuaDLL.lua_pushstdcallcfunction(L, set_duration);
			LuaDLL.lua_setfield(L, -2, "set_duration");
			
			LuaDLL.lua_pushstdcallcfunction(L, get_topYRatio);
			LuaDLL.lua_setfield(L, -2, "get_topYRatio");
			
			LuaDLL.lua_pushstdcallcfunction(L, set_topYRatio);
			LuaDLL.lua_setfield(L, -2, "set_topYRatio");
			
			LuaDLL.lua_pushstdcallcfunction(L, get_bottomYRatio);
			LuaDLL.lua_setfield(L, -2, "get_bottomYRatio");
			
			LuaDLL.lua_pushstdcallcfunction(L, set_bottomYRatio);
			LuaDLL.lua_setfield(L, -2, "set_bottomYRatio");
			
			LuaDLL.lua_pushstdcallcfunction(L, get_clearCacheAfter);
			LuaDLL.lua_setfield(L, -2, "get_clearCacheAfter");
			
			LuaDLL.lua_pushstdcallcfunction(L, set_clearCacheAfter);
			LuaDLL.lua_setfield(L, -2, "set_clearCacheAfter");
			
			LuaDLL.lua_pushstdcallcfunction(L, get_fixedSpeed);
			LuaDLL.lua_setfield(L, -2, "get_fixedSpeed");
			
			LuaDLL.lua_pushstdcallcfunction(L, set_fixedSpeed);
			LuaDLL.lua_setfield(L, -2, "set_fixedSpeed");
			
			LuaDLL.lua_pushstdcallcfunction(L, get_speed);
			LuaDLL.lua_setfield(L, -2, "get_speed");
			
			LuaDLL.lua_pushstdcallcfunction(L, set_speed);
			LuaDLL.lua_setfield(L, -2, "set_speed");
			
			LuaDLL.lua_pushstdcallcfunction(L, get_maxTime);
			LuaDLL.lua_setfield(L, -2, "get_maxTime");
			
			LuaDLL.lua_pushstdcallcfunction(L, set_maxTime);
			LuaDLL.lua_setfield(L, -2, "set_maxTime");
			
			LuaDLL.lua_pushstdcallcfunction(L, get_minTime);
			LuaDLL.lua_setfield(L, -2, "get_minTime");
			
			LuaDLL.lua_pushstdcallcfunction(L, set_minTime);
			LuaDLL.lua_setfield(L, -2, "set_minTime");
			
			LuaDLL.lua_pushstdcallcfunction(L, get_center);
			LuaDLL.lua_setfield(L, -2, "get_center");
			
			LuaDLL.lua_pushstdcallcfunction(L, set_center);
			LuaDLL.lua_setfield(L, -2, "set_center");
			
			LuaDLL.lua_pushstdcallcfunction(L, get_skipFrame);
			LuaDLL.lua_setfield(L, -2, "get_skipFrame");
			
			LuaDLL.lua_pushstdcallcfunction(L, set_skipFrame);
			LuaDLL.lua_setfield(L, -2, "set_skipFrame");
			
			LuaDLL.lua_pushstdcallcfunction(L, sendMsg);
			LuaDLL.lua_setfield(L, -2, "sendMsg");
			
			LuaDLL.lua_pushstdcallcfunction(L, clearCache);
			LuaDLL.lua_setfield(L, -2, "clearCache");
			
			LuaDLL.lua_pushstdcallcfunction(L, clearMsg);
			LuaDLL.lua_setfield(L, -2, "clearMsg");
			
			LuaDLL.lua_pushstdcallcfunction(L, clearScreen);
			LuaDLL.lua_setfield(L, -2, "clearScreen");
			
			LuaDLL.lua_pushstdcallcfunction(L, msgCount);
			LuaDLL.lua_setfield(L, -2, "msgCount");
			
			LuaDLL.lua_pushstdcallcfunction(L, get_isnil);
			LuaDLL.lua_setfield(L, -2, "get_isnil");
			

			// unbind maps to the shared LuaStatic.removeGameObjectFrameCache callback rather than
			// to one of this class's methods.
			LuaDLL.lua_pushstdcallcfunction(L, LuaStatic.removeGameObjectFrameCache);
			LuaDLL.lua_setfield(L, -2, "unbind");

			// setglobal consumes only the copy, so the method table stays on the stack for the
			// __index link below.
			LuaDLL.lua_pushvalue(L,-1);
			LuaDLL.lua_setglobal(L, "mtUIDanMu");

			// The stack becomes methods, new table, methods. setfield then sets the new table's
			// __index to methods, and setglobal pops the new table as mtpUIDanMu.
			LuaDLL.lua_newtable(L);
			LuaDLL.lua_pushvalue(L,-2);
			LuaDLL.lua_setfield(L,-2, "__index");
			LuaDLL.lua_setglobal(L, "mtpUIDanMu");

			// Popping the method table keeps Register stack-neutral.
			LuaDLL.lua_pop(L, 1);
		}

		/// <summary>
		/// This method needs both globals to exist already. Once mtpMonoBehaviour is the metatable
		/// of mtUIDanMu, a name missing from this method table is looked up through that table's
		/// __index.
		/// </summary>
		public static void SetMtLink(IntPtr L)
		{
			LuaDLL.lua_getglobal(L, "mtUIDanMu");	//mt
			LuaDLL.lua_getglobal(L, "mtpMonoBehaviour");		//mt mtp
			LuaDLL.lua_setmetatable(L, -2);			// mt

			// The class table receives the name UIDanMu and a __gc entry set to
			// LuaStatic.GameObjectGC.
			LuaDLL.lua_newtable(L);         //mt table
			LuaDLL.lua_pushstring(L, "UIDanMu");	//mt table "UIDanMu"
			LuaDLL.lua_setfield(L, -2, "name");		//mt table
			LuaDLL.lua_pushstdcallcfunction(L, LuaStatic.GameObjectGC);
			LuaDLL.lua_setfield(L, -2, "__gc");
			

			LuaDLL.lua_newtable(L);					//mt table table
            // Each pushvalue(-4) copies the slot three below the top, since every push grows the
            // stack by one. createcstable therefore receives the method table, the class table and
            // the fresh table, in that order, under pcall with no results kept.
            LuaDLL.lua_getglobal(L, "createcstable");
			LuaDLL.lua_pushvalue(L, -4);	 	//  mt table table createcstable mt
		    LuaDLL.lua_pushvalue(L, -4);	 	//  mt table table createcstable mt table
		    LuaDLL.lua_pushvalue(L, -4);	 	//  mt table table createcstable mt table table
		    LuaDLL.lua_pcall(L, 3, 0, 0);							//  mt table table

			// set metatable
			LuaDLL.lua_setmetatable(L, -2);		// mt table
			// The fresh table has just become the class table's metatable. The class table is then
			// published as global UIDanMu, and the final pop removes mtUIDanMu.
			LuaDLL.lua_setglobal(L,"UIDanMu");  // mt

			LuaDLL.lua_pop(L, 1);
		}
	}
}
