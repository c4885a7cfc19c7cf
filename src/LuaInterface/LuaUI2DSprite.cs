/*
 * Exposes UI2DSprite instances to Lua through static callbacks that take the instance as argument
 * 1 and, for setters, the new value as argument 2. Object members are pushed through
 * LuaStatic.addGameObject2Lua with a fixed type tag, and Vector4 members go through LuaStatic's
 * Vector4 read and write helpers. mainTexture, premultipliedAlpha and drawingDimensions have
 * getters only. Register builds the mtUI2DSprite method table and its mtpUI2DSprite proxy, and
 * SetMtLink chains that table to mtpUIBasicSprite and publishes the global UI2DSprite.
 */
using System;
using System.Collections.Generic;
using LuaInterface;

namespace LuaInterface
{
	public class LuaUI2DSprite
	{
		public LuaUI2DSprite() {}
		/// <summary>
		/// Holds the registry shared with the other wrapper classes; get_isnil looks userdata
		/// addresses up here.
		/// </summary>
		public static readonly Dictionary<long,object> objs = LuaStatic.objs; 
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_sprite2D(IntPtr L)
		{
			// nil, or any object that is not a UI2DSprite, becomes null under the as cast and is
			// raised as a Lua error, and each instance callback below checks the same way.
			UI2DSprite obj = Funcs.GetObj(L,1) as UI2DSprite;
			if(obj==null)
			{
				LuaStatic.traceback(L,"nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// A null sprite still pushes one result through the helper, without a type name;
			// otherwise the value is tagged "Sprite".
			if(obj.sprite2D == null)
			{
				LuaStatic.addGameObject2Lua(L,null,string.Empty);
				return 1;
			}
			
			LuaStatic.addGameObject2Lua(L,obj.sprite2D, "Sprite");
			
			return 1;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int set_sprite2D(IntPtr L)
		{
			UI2DSprite obj = Funcs.GetObj(L,1) as UI2DSprite;
			if(obj==null)
			{
				LuaStatic.traceback(L,"nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// nil clears the sprite; any other value is cast directly to UnityEngine.Sprite and
			// throws InvalidCastException on a wrong type. The material and shader setters follow
			// the same rule.
			if(!LuaDLL.lua_isnil(L, 2))
				obj.sprite2D = (UnityEngine.Sprite)Funcs.GetObj(L, 2);
			else
				obj.sprite2D = null;
			return 0;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_material(IntPtr L)
		{
			UI2DSprite obj = Funcs.GetObj(L,1) as UI2DSprite;
			if(obj==null)
			{
				LuaStatic.traceback(L,"nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			if(obj.material == null)
			{
				LuaStatic.addGameObject2Lua(L,null,string.Empty);
				return 1;
			}
			
			LuaStatic.addGameObject2Lua(L,obj.material, "Material");
			
			return 1;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int set_material(IntPtr L)
		{
			UI2DSprite obj = Funcs.GetObj(L,1) as UI2DSprite;
			if(obj==null)
			{
				LuaStatic.traceback(L,"nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			if(!LuaDLL.lua_isnil(L, 2))
				obj.material = (UnityEngine.Material)Funcs.GetObj(L, 2);
			else
				obj.material = null;
			return 0;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_shader(IntPtr L)
		{
			UI2DSprite obj = Funcs.GetObj(L,1) as UI2DSprite;
			if(obj==null)
			{
				LuaStatic.traceback(L,"nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			if(obj.shader == null)
			{
				LuaStatic.addGameObject2Lua(L,null,string.Empty);
				return 1;
			}
			
			LuaStatic.addGameObject2Lua(L,obj.shader, "Shader");
			
			return 1;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int set_shader(IntPtr L)
		{
			UI2DSprite obj = Funcs.GetObj(L,1) as UI2DSprite;
			if(obj==null)
			{
				LuaStatic.traceback(L,"nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			if(!LuaDLL.lua_isnil(L, 2))
				obj.shader = (UnityEngine.Shader)Funcs.GetObj(L, 2);
			else
				obj.shader = null;
			return 0;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_mainTexture(IntPtr L)
		{
			UI2DSprite obj = Funcs.GetObj(L,1) as UI2DSprite;
			if(obj==null)
			{
				LuaStatic.traceback(L,"nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// Read-only from Lua, because Register exposes no set_mainTexture.
			if(obj.mainTexture == null)
			{
				LuaStatic.addGameObject2Lua(L,null,string.Empty);
				return 1;
			}
			
			// The tag is always "Texture", whatever the runtime subclass of the returned texture.
			LuaStatic.addGameObject2Lua(L,obj.mainTexture, "Texture");
			
			return 1;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_premultipliedAlpha(IntPtr L)
		{
			UI2DSprite obj = Funcs.GetObj(L,1) as UI2DSprite;
			if(obj==null)
			{
				LuaStatic.traceback(L,"nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// Read-only from Lua; no setter is registered for premultipliedAlpha.
			LuaDLL.lua_pushboolean(L, obj.premultipliedAlpha);
			return 1;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_drawingDimensions(IntPtr L)
		{
			UI2DSprite obj = Funcs.GetObj(L,1) as UI2DSprite;
			if(obj==null)
			{
				LuaStatic.traceback(L,"nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			// drawingDimensions is pushed by the shared Vector4 helper, and Lua has no setter for
			// it.
			LuaStatic.WriteVector4ToLua(L, obj.drawingDimensions);
			return 1;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_border(IntPtr L)
		{
			UI2DSprite obj = Funcs.GetObj(L,1) as UI2DSprite;
			if(obj==null)
			{
				LuaStatic.traceback(L,"nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			LuaStatic.WriteVector4ToLua(L, obj.border);
			return 1;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int set_border(IntPtr L)
		{
			UI2DSprite obj = Funcs.GetObj(L,1) as UI2DSprite;
			if(obj==null)
			{
				LuaStatic.traceback(L,"nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			UnityEngine.Vector4 v = default(UnityEngine.Vector4);
			// Argument 2 is converted by ReadVector4FromLua and assigned as a whole, so border has
			// no per-component setter here.
			v = LuaStatic.ReadVector4FromLua(L, 2);
			obj.border=v;
			return 0;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int MakePixelPerfect(IntPtr L)
		{
			UI2DSprite obj = Funcs.GetObj(L,1) as UI2DSprite;
			if(obj==null)
			{
				LuaStatic.traceback(L,"nullobj call");
				LuaDLL.lua_error(L);
				return 1;
			}
			obj.MakePixelPerfect();
			return 0;
		}
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_isnil(IntPtr L)
		{
			IntPtr go = LuaDLL.lua_touserdata(L, 1);
			UI2DSprite obj = null;
			object val = null;
			// An address absent from the shared registry reports nil; a found entry reports
			// whether it equals null under UI2DSprite's ==, and an entry of another type throws at
			// the cast.
			if(objs.TryGetValue(go.ToInt64(),out val))
			{
				obj = (UI2DSprite)val;
				LuaDLL.lua_pushboolean(L, obj==null);
				return 1;
			}
			LuaDLL.lua_pushboolean(L, true);
			return 1;
		}
		public static void Register(IntPtr L)
		{
			// Every lua_setfield pops the function just pushed and stores it under its name, which
			// keeps the new table at -2.
			LuaDLL.lua_newtable(L);
			LuaDLL.lua_pushstdcallcfunction(L, get_sprite2D);
			LuaDLL.lua_setfield(L, -2, "get_sprite2D");
			LuaDLL.lua_pushstdcallcfunction(L, set_sprite2D);
			LuaDLL.lua_setfield(L, -2, "set_sprite2D");
			LuaDLL.lua_pushstdcallcfunction(L, get_material);
			LuaDLL.lua_setfield(L, -2, "get_material");
			LuaDLL.lua_pushstdcallcfunction(L, set_material);
			LuaDLL.lua_setfield(L, -2, "set_material");
			LuaDLL.lua_pushstdcallcfunction(L, get_shader);
			LuaDLL.lua_setfield(L, -2, "get_shader");
			LuaDLL.lua_pushstdcallcfunction(L, set_shader);
			LuaDLL.lua_setfield(L, -2, "set_shader");
			LuaDLL.lua_pushstdcallcfunction(L, get_mainTexture);
			LuaDLL.lua_setfield(L, -2, "get_mainTexture");
			LuaDLL.lua_pushstdcallcfunction(L, get_premultipliedAlpha);
			LuaDLL.lua_setfield(L, -2, "get_premultipliedAlpha");
			LuaDLL.lua_pushstdcallcfunction(L, get_drawingDimensions);
			LuaDLL.lua_setfield(L, -2, "get_drawingDimensions");
			LuaDLL.lua_pushstdcallcfunction(L, get_border);
			LuaDLL.lua_setfield(L, -2, "get_border");
			LuaDLL.lua_pushstdcallcfunction(L, set_border);
			LuaDLL.lua_setfield(L, -2, "set_border");
			LuaDLL.lua_pushstdcallcfunction(L, MakePixelPerfect);
			LuaDLL.lua_setfield(L, -2, "MakePixelPerfect");
			LuaDLL.lua_pushstdcallcfunction(L, get_isnil);
			LuaDLL.lua_setfield(L, -2, "get_isnil");
			LuaDLL.lua_pushstdcallcfunction(L, LuaStatic.removeGameObjectFrameCache);
			LuaDLL.lua_setfield(L, -2, "unbind");
			// The copy is consumed by setglobal, and the original stays on the stack so the
			// proxy's __index can point at it.
			LuaDLL.lua_pushvalue(L, -1);
			LuaDLL.lua_setglobal(L,"mtUI2DSprite");
			
			LuaDLL.lua_newtable(L);
			LuaDLL.lua_pushvalue(L, -2);
			LuaDLL.lua_setfield(L, -2, "__index");
			LuaDLL.lua_setglobal(L,"mtpUI2DSprite");
			// Removes the method table, so Register leaves the stack as it found it.
			LuaDLL.lua_pop(L, 1);
		}
		public static void SetMtLink(IntPtr L)
		{
			LuaDLL.lua_getglobal(L, "mtUI2DSprite");
			// Linking to mtpUIBasicSprite rather than mtpMonoBehaviour sends lookups that miss
			// here to UIBasicSprite's callbacks, and that proxy must already exist when this runs.
			LuaDLL.lua_getglobal(L, "mtpUIBasicSprite");
			LuaDLL.lua_setmetatable(L, -2);

			LuaDLL.lua_newtable(L); // meta
			LuaDLL.lua_pushstring(L, "UI2DSprite");
			LuaDLL.lua_setfield(L, -2, "name");
			
			LuaDLL.lua_pushstdcallcfunction(L, LuaStatic.GameObjectGC);
			LuaDLL.lua_setfield(L, -2, "__gc");
			
			LuaDLL.lua_newtable(L); // table
			// The three pushvalue(-4) calls copy mt, meta and table in turn, because each push
			// shifts them one slot deeper. pcall consumes the function and the copies and keeps no
			// results.
			LuaDLL.lua_getglobal(L, "createcstable");
			LuaDLL.lua_pushvalue(L, -4);
			LuaDLL.lua_pushvalue(L, -4);
			LuaDLL.lua_pushvalue(L, -4);
			LuaDLL.lua_pcall(L, 3, 0, 0);
			
			// The new table becomes meta's metatable, meta is published as UI2DSprite, and the pop
			// drops mt.
			LuaDLL.lua_setmetatable(L, -2);
			LuaDLL.lua_setglobal(L, "UI2DSprite");
			LuaDLL.lua_pop(L, 1);
		}
	}
}
