/*
 * Exposes TypewriterEffect instances to Lua through static callbacks that read their arguments
 * from the Lua stack and push results back onto it. Each instance accessor takes the object as
 * argument 1 and any new value as argument 2; getters push one result and setters push none.
 * Because current is static, set_current takes its value as argument 1. Register gathers the
 * callbacks into a method table, published as mtTypewriterEffect, and into a proxy,
 * mtpTypewriterEffect, whose __index points at that table. SetMtLink then chains the table to
 * mtpMonoBehaviour and builds the global TypewriterEffect, so it must run after Register has run
 * here and for MonoBehaviour.
 */
using System;
using System.Collections.Generic;
using LuaInterface;

namespace LuaInterface
{
	public class LuaTypewriterEffect
	{
		public LuaTypewriterEffect() {}
		/// <summary>
		/// Holds the same registry object as LuaStatic.objs, and the other wrapper classes here
		/// hold it too, so entries are not kept per type. get_isnil resolves userdata addresses
		/// against it.
		/// </summary>
		public static readonly Dictionary<long,object> objs = LuaStatic.objs; 
		/// <summary>
		/// The attribute marks the static method as a callback that native code calls through a
		/// function pointer, which Mono's ahead-of-time builds require for methods handed to Lua.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_isActive(IntPtr L)
		{
			// The as cast turns nil or any object that is not a TypewriterEffect into null. That
			// case is reported through traceback and raised with lua_error instead of pushing a
			// value, and every instance callback below opens with the same check.
			TypewriterEffect obj = Funcs.GetObj(L,1) as TypewriterEffect;
			if(obj==null)
			{
				LuaStatic.traceback(L,"nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			LuaDLL.lua_pushboolean(L, obj.isActive);
			
			return 1;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_current(IntPtr L)
		{
			// No instance argument is read because current is static. A null value still pushes
			// one result through addGameObject2Lua, without a type name.
			if(TypewriterEffect.current == null)
			{
				LuaStatic.addGameObject2Lua(L,null,string.Empty);
				return 1;
			}
			
			LuaStatic.addGameObject2Lua(L,TypewriterEffect.current, "TypewriterEffect");
			
			return 1;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int set_current(IntPtr L)
		{
			// A Lua nil clears current. Any other value is cast directly, so an object of another
			// type throws InvalidCastException.
			if(!LuaDLL.lua_isnil(L, 1))
				TypewriterEffect.current = ((TypewriterEffect)Funcs.GetObj(L, 1));
			else
				TypewriterEffect.current = null;
			return 0;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_charsPerSecond(IntPtr L)
		{
			TypewriterEffect obj = Funcs.GetObj(L,1) as TypewriterEffect;
			if(obj==null)
			{
				LuaStatic.traceback(L,"nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// Pushed with lua_pushinteger, unlike the float fields below, which use
			// lua_pushnumber.
			LuaDLL.lua_pushinteger(L, obj.charsPerSecond);
			return 1;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int set_charsPerSecond(IntPtr L)
		{
			TypewriterEffect obj = Funcs.GetObj(L,1) as TypewriterEffect;
			if(obj==null)
			{
				LuaStatic.traceback(L,"nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// lua_tointeger yields 0 when argument 2 is neither a number nor a numeric string, so
			// such a value sets charsPerSecond to zero.
			obj.charsPerSecond= LuaDLL.lua_tointeger(L, 2);
			return 0;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_fadeInTime(IntPtr L)
		{
			TypewriterEffect obj = Funcs.GetObj(L,1) as TypewriterEffect;
			if(obj==null)
			{
				LuaStatic.traceback(L,"nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			LuaDLL.lua_pushnumber(L, obj.fadeInTime);
			return 1;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int set_fadeInTime(IntPtr L)
		{
			TypewriterEffect obj = Funcs.GetObj(L,1) as TypewriterEffect;
			if(obj==null)
			{
				LuaStatic.traceback(L,"nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// lua_tonumber returns a double, which is narrowed to float here. A numeric string
			// such as "0.25" is accepted and any non-number becomes 0, and delayOnPeriod and
			// delayOnNewLine are converted the same way.
			obj.fadeInTime= (float)LuaDLL.lua_tonumber(L, 2);
			return 0;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_delayOnPeriod(IntPtr L)
		{
			TypewriterEffect obj = Funcs.GetObj(L,1) as TypewriterEffect;
			if(obj==null)
			{
				LuaStatic.traceback(L,"nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			LuaDLL.lua_pushnumber(L, obj.delayOnPeriod);
			return 1;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int set_delayOnPeriod(IntPtr L)
		{
			TypewriterEffect obj = Funcs.GetObj(L,1) as TypewriterEffect;
			if(obj==null)
			{
				LuaStatic.traceback(L,"nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			obj.delayOnPeriod= (float)LuaDLL.lua_tonumber(L, 2);
			return 0;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_delayOnNewLine(IntPtr L)
		{
			TypewriterEffect obj = Funcs.GetObj(L,1) as TypewriterEffect;
			if(obj==null)
			{
				LuaStatic.traceback(L,"nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			LuaDLL.lua_pushnumber(L, obj.delayOnNewLine);
			return 1;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int set_delayOnNewLine(IntPtr L)
		{
			TypewriterEffect obj = Funcs.GetObj(L,1) as TypewriterEffect;
			if(obj==null)
			{
				LuaStatic.traceback(L,"nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			obj.delayOnNewLine= (float)LuaDLL.lua_tonumber(L, 2);
			return 0;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_scrollView(IntPtr L)
		{
			TypewriterEffect obj = Funcs.GetObj(L,1) as TypewriterEffect;
			if(obj==null)
			{
				LuaStatic.traceback(L,"nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// A missing scroll view pushes null through the same helper, so Lua gets one result
			// either way; otherwise the object is tagged "UIScrollView".
			if(obj.scrollView == null)
			{
				LuaStatic.addGameObject2Lua(L,null,string.Empty);
				return 1;
			}
			
			LuaStatic.addGameObject2Lua(L,obj.scrollView, "UIScrollView");
			
			return 1;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int set_scrollView(IntPtr L)
		{
			TypewriterEffect obj = Funcs.GetObj(L,1) as TypewriterEffect;
			if(obj==null)
			{
				LuaStatic.traceback(L,"nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// nil clears the reference; any other value is cast directly to UIScrollView and
			// throws if it has another type.
			if(!LuaDLL.lua_isnil(L, 2))
				obj.scrollView = ((UIScrollView)Funcs.GetObj(L, 2));
			else
				obj.scrollView = null;
			return 0;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_keepFullDimensions(IntPtr L)
		{
			TypewriterEffect obj = Funcs.GetObj(L,1) as TypewriterEffect;
			if(obj==null)
			{
				LuaStatic.traceback(L,"nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			LuaDLL.lua_pushboolean(L, obj.keepFullDimensions);
			return 1;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int set_keepFullDimensions(IntPtr L)
		{
			TypewriterEffect obj = Funcs.GetObj(L,1) as TypewriterEffect;
			if(obj==null)
			{
				LuaStatic.traceback(L,"nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// lua_toboolean follows Lua truthiness: only nil and false give false, so passing the
			// number 0 sets the flag to true.
			obj.keepFullDimensions= LuaDLL.lua_toboolean(L, 2);
			return 0;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_onFinished(IntPtr L)
		{
			TypewriterEffect obj = Funcs.GetObj(L,1) as TypewriterEffect;
			if(obj==null)
			{
				LuaStatic.traceback(L,"nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// Builds a fresh Lua array whose indices start at 1, keeping list order. A null entry
			// goes through the helper without a type name but still uses up an index.
			int idx = 0;
			LuaDLL.lua_newtable(L);
			foreach(EventDelegate val in obj.onFinished)
			{
				if(val==null)
					LuaStatic.addGameObject2Lua(L,null,string.Empty);
				else
					LuaStatic.addGameObject2Lua(L,val, "EventDelegate");
				idx++;
				// Each pass starts with [table, value] on the stack. Pushing idx and inserting it
				// below the value gives [table, idx, value], and settable at -3 stores table[idx]
				// = value and pops both, leaving only the table. For two delegates the result is
				// {[1]=d1, [2]=d2}.
				LuaDLL.lua_pushnumber(L, idx);
				LuaDLL.lua_insert(L, -2);
				LuaDLL.lua_settable(L, -3);
			}
			
			return 1;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int set_onFinished(IntPtr L)
		{
			TypewriterEffect obj = Funcs.GetObj(L,1) as TypewriterEffect;
			if(obj==null)
			{
				LuaStatic.traceback(L,"nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// The list is replaced rather than cleared, so anything still holding the old list
			// keeps its contents. The new list gets one entry per slot from 1 to the table length,
			// and nil slots become null entries.
			obj.onFinished = new List<EventDelegate>();
			int __cnt = LuaDLL.lua_objlen(L, 2);
			for(int __i = 0; __i < __cnt; __i++)
			{
				EventDelegate val = null;
				// After the key is pushed, index -2 is whatever was on top before the push, so the
				// table must be the topmost stack value when this callback runs. gettable swaps
				// the key for table[__i + 1]; a length of 3 reads keys 1, 2 and 3.
				LuaDLL.lua_pushinteger(L, __i + 1); LuaDLL.lua_gettable(L, -2);
				if(!LuaDLL.lua_isnil(L, -1))
					val = ((EventDelegate)Funcs.GetObj(L, -1));
				else
					val = null;
				// Popping the fetched element puts the table back on top, so the next -2 lookup
				// still finds it.
				LuaDLL.lua_pop(L, 1);
				obj.onFinished.Add(val);
			}
			return 0;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int ResetToBeginning(IntPtr L)
		{
			TypewriterEffect obj = Funcs.GetObj(L,1) as TypewriterEffect;
			if(obj==null)
			{
				LuaStatic.traceback(L,"nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			obj.ResetToBeginning();
			return 0;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int Finish(IntPtr L)
		{
			TypewriterEffect obj = Funcs.GetObj(L,1) as TypewriterEffect;
			if(obj==null)
			{
				LuaStatic.traceback(L,"nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			obj.Finish();
			return 0;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_isnil(IntPtr L)
		{
			// Argument 1 is read as a raw userdata pointer whose address is the registry key. A
			// non-userdata argument gives a null pointer, which is looked up like any other key.
			IntPtr go = LuaDLL.lua_touserdata(L, 1);
			TypewriterEffect obj = null;
			object val = null;
			// A found entry is cast and checked with TypewriterEffect's == against null; an entry
			// of another type throws at the cast. An address absent from the registry is reported
			// as nil.
			if(objs.TryGetValue(go.ToInt64(),out val))
			{
				obj = (TypewriterEffect)val;
				LuaDLL.lua_pushboolean(L, obj==null);
				return 1;
			}
			LuaDLL.lua_pushboolean(L, true);
			return 1;
		}
		public static void Register(IntPtr L)
		{
			// Each lua_setfield pops the function just pushed and stores it under its name, which
			// leaves the new table at -2 for the next pair.
			LuaDLL.lua_newtable(L);
			LuaDLL.lua_pushstdcallcfunction(L, get_isActive);
			LuaDLL.lua_setfield(L, -2, "get_isActive");
			LuaDLL.lua_pushstdcallcfunction(L, get_current);
			LuaDLL.lua_setfield(L, -2, "get_current");
			LuaDLL.lua_pushstdcallcfunction(L, set_current);
			LuaDLL.lua_setfield(L, -2, "set_current");
			LuaDLL.lua_pushstdcallcfunction(L, get_charsPerSecond);
			LuaDLL.lua_setfield(L, -2, "get_charsPerSecond");
			LuaDLL.lua_pushstdcallcfunction(L, set_charsPerSecond);
			LuaDLL.lua_setfield(L, -2, "set_charsPerSecond");
			LuaDLL.lua_pushstdcallcfunction(L, get_fadeInTime);
			LuaDLL.lua_setfield(L, -2, "get_fadeInTime");
			LuaDLL.lua_pushstdcallcfunction(L, set_fadeInTime);
			LuaDLL.lua_setfield(L, -2, "set_fadeInTime");
			LuaDLL.lua_pushstdcallcfunction(L, get_delayOnPeriod);
			LuaDLL.lua_setfield(L, -2, "get_delayOnPeriod");
			LuaDLL.lua_pushstdcallcfunction(L, set_delayOnPeriod);
			LuaDLL.lua_setfield(L, -2, "set_delayOnPeriod");
			LuaDLL.lua_pushstdcallcfunction(L, get_delayOnNewLine);
			LuaDLL.lua_setfield(L, -2, "get_delayOnNewLine");
			LuaDLL.lua_pushstdcallcfunction(L, set_delayOnNewLine);
			LuaDLL.lua_setfield(L, -2, "set_delayOnNewLine");
			LuaDLL.lua_pushstdcallcfunction(L, get_scrollView);
			LuaDLL.lua_setfield(L, -2, "get_scrollView");
			LuaDLL.lua_pushstdcallcfunction(L, set_scrollView);
			LuaDLL.lua_setfield(L, -2, "set_scrollView");
			LuaDLL.lua_pushstdcallcfunction(L, get_keepFullDimensions);
			LuaDLL.lua_setfield(L, -2, "get_keepFullDimensions");
			LuaDLL.lua_pushstdcallcfunction(L, set_keepFullDimensions);
			LuaDLL.lua_setfield(L, -2, "set_keepFullDimensions");
			LuaDLL.lua_pushstdcallcfunction(L, get_onFinished);
			LuaDLL.lua_setfield(L, -2, "get_onFinished");
			LuaDLL.lua_pushstdcallcfunction(L, set_onFinished);
			LuaDLL.lua_setfield(L, -2, "set_onFinished");
			LuaDLL.lua_pushstdcallcfunction(L, ResetToBeginning);
			LuaDLL.lua_setfield(L, -2, "ResetToBeginning");
			LuaDLL.lua_pushstdcallcfunction(L, Finish);
			LuaDLL.lua_setfield(L, -2, "Finish");
			LuaDLL.lua_pushstdcallcfunction(L, get_isnil);
			LuaDLL.lua_setfield(L, -2, "get_isnil");
			// unbind uses LuaStatic's shared frame-cache removal callback, not a
			// TypewriterEffect-specific one.
			LuaDLL.lua_pushstdcallcfunction(L, LuaStatic.removeGameObjectFrameCache);
			LuaDLL.lua_setfield(L, -2, "unbind");
			// The table is duplicated so that setglobal consumes the copy and the original stays
			// on the stack for the proxy below.
			LuaDLL.lua_pushvalue(L, -1);
			LuaDLL.lua_setglobal(L,"mtTypewriterEffect");
			
			// The proxy holds only __index, set to the method table. The final pop removes the
			// method table, leaving the stack as it was on entry.
			LuaDLL.lua_newtable(L);
			LuaDLL.lua_pushvalue(L, -2);
			LuaDLL.lua_setfield(L, -2, "__index");
			LuaDLL.lua_setglobal(L,"mtpTypewriterEffect");
			LuaDLL.lua_pop(L, 1);
		}
		public static void SetMtLink(IntPtr L)
		{
			// With the parent's proxy as its metatable, the method table passes missed lookups on
			// to mtpMonoBehaviour. MonoBehaviour's Register must already have run, or the global
			// read is nil and no chain is set.
			LuaDLL.lua_getglobal(L, "mtTypewriterEffect");
			LuaDLL.lua_getglobal(L, "mtpMonoBehaviour");
			LuaDLL.lua_setmetatable(L, -2);

			LuaDLL.lua_newtable(L); // meta
			LuaDLL.lua_pushstring(L, "TypewriterEffect");
			LuaDLL.lua_setfield(L, -2, "name");
			
			LuaDLL.lua_pushstdcallcfunction(L, LuaStatic.GameObjectGC);
			LuaDLL.lua_setfield(L, -2, "__gc");
			
			LuaDLL.lua_newtable(L); // table
			// The stack is now [mt, meta, table, createcstable]. Each push moves those values one
			// slot deeper, so the three pushvalue(-4) calls copy mt, meta and table in turn. pcall
			// then consumes the function and the three copies and keeps no results.
			LuaDLL.lua_getglobal(L, "createcstable");
			LuaDLL.lua_pushvalue(L, -4);
			LuaDLL.lua_pushvalue(L, -4);
			LuaDLL.lua_pushvalue(L, -4);
			LuaDLL.lua_pcall(L, 3, 0, 0);
			
			// With [mt, meta, table] left, table becomes meta's metatable. meta is published as
			// the global TypewriterEffect, and the final pop drops mt to balance the stack.
			LuaDLL.lua_setmetatable(L, -2);
			LuaDLL.lua_setglobal(L, "TypewriterEffect");
			LuaDLL.lua_pop(L, 1);
		}
	}
}
