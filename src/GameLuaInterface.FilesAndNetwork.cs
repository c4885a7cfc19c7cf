/*
 * Exposes Lua-callable functions that capture part of the screen to a JPEG file, query
 * directory-server and resource-version state, read, delete and hash data, and run HTTP downloads,
 * uploads, posts and local file loads. Each asynchronous entry point checks its Lua stack
 * arguments, raising a Lua error on bad input, then stores the callback function in the Lua
 * registry with luaL_ref. It starts a coroutine on EntryPoint.Instance and returns true at once.
 * The coroutine waits for the frame end or the WWW request, fetches the callback, releases its
 * reference, and calls it through wLua.L.PCall with the outcome.
 */
using System;
using UnityEngine;
using ObveTec;
using System.Collections;
using LuaInterface;
using System.IO;
using UnityEngine.UI;
using Cinemachine;
using Cinemachine.PostFX;
using com.wyrmtale;
using DragonU3DSDK;
using AssetUtility;
using System.Collections.Generic;

public partial class GameLuaInterface {
	/// <summary>
	/// Builds a new texture of ceil(size * scaleFactor) in each dimension, keeping the source
	/// format and mip setting, and fills each target pixel by bilinear sampling of the source. For
	/// example, a 1920x1080 source at 0.5 gives 960x540, and target pixel (3,0) samples source
	/// coordinate (6,0).
	/// </summary>
	private static Texture2D ScaleTextureBilinear(Texture2D originalTexture, float scaleFactor) {
		Texture2D newTexture = new Texture2D(Mathf.CeilToInt(originalTexture.width * scaleFactor),Mathf.CeilToInt(originalTexture.height * scaleFactor) ,originalTexture.format,originalTexture.mipmapCount > 1);
		// Distance in source pixels between neighbouring target pixels; the inverse of the scale
		// factor.
		float texelWidth = 1.0f / scaleFactor;
		int maxX = originalTexture.width - 1;
		int maxY = originalTexture.height - 1;

		for (var y = 0; y < newTexture.height; ++y)
		{
			for (var x = 0; x < newTexture.width; ++x)
			{
				float calcX = x * texelWidth; //计算采样浮点坐标
				float calcY = y * texelWidth;

				// Clamping to the last row or column keeps every neighbour index inside the
				// source, so at the right or bottom edge the second neighbour is the same pixel as
				// the first.
				int floorX1 = Mathf.Min(maxX, Mathf.FloorToInt(calcX));
				int floorY1 = Mathf.Min(maxY, Mathf.FloorToInt(calcY));
				int floorX2 = Mathf.Min(maxX, floorX1 + 1);
				int floorY2 = Mathf.Min(maxY, floorY1 + 1);

				// Because x is below ceil(width * scale), calcX stays below the source width, so
				// dx and dy stay in [0, 1).
				float dx = calcX - floorX1;
				float dy = calcY - floorY1;

				// The four weights always sum to 1; with dx = 0.25 and dy = 0 they are 0.75, 0.25,
				// 0 and 0.
				float c1 = (1 - dx) * (1 - dy);
				float c2 = dx * (1 - dy);
				float c3 = (1 - dx) * dy;
				float c4 = dx * dy;

				Color color1 = originalTexture.GetPixel(floorX1, floorY1);  //取得四个相邻点的颜色
				Color color2 = originalTexture.GetPixel(floorX2, floorY1);
				Color color3 = originalTexture.GetPixel(floorX1, floorY2);
				Color color4 = originalTexture.GetPixel(floorX2, floorY2);

				// Clamp01 keeps each channel in [0, 1] against floating-point rounding in the
				// weighted sum.
				Color newColor = new Color(Mathf.Clamp01(color1.r * c1 + color2.r * c2 + color3.r * c3 + color4.r * c4),
				                           Mathf.Clamp01(color1.g * c1 + color2.g * c2 + color3.g * c3 + color4.g * c4),
				                           Mathf.Clamp01(color1.b * c1 + color2.b * c2 + color3.b * c3 + color4.b * c4),
				                           Mathf.Clamp01(color1.a * c1 + color2.a * c2 + color3.a * c3 + color4.a * c4));
				newTexture.SetPixel(x, y, newColor);
			}
		}
		// The source texture is destroyed here, so the caller must use only the returned texture
		// afterwards.
		UnityEngine.Object.Destroy(originalTexture);

		return newTexture;
	}

	/// <summary>
	/// Saves the given screen rectangle as a JPEG, optionally scaled down so its longer side fits
	/// the limit, then calls the Lua callback with (saved, filename).
	/// </summary>
	private static IEnumerator CutImage(int left,int top,int w,int h,string filename,int callbackRef,int limit) {
		// Waiting for the end of the frame lets ReadPixels read the finished rendering of the
		// current frame.
		yield return new WaitForEndOfFrame();
		var texori = new Texture2D(w, h, TextureFormat.RGB24, false);
		var rect = new Rect (left, top, w, h);
		// Copies the rectangle from the active render target into texori at (0, 0).
		texori.ReadPixels (rect, 0, 0,false);
		int maxsize = Mathf.Max(w,h);
		Texture2D tex = texori;
		// Scaling happens only when a positive limit is exceeded; 1920x1080 with limit 1024 uses
		// factor 1024/1920 and yields 1024x576.
		if (limit > 0 && maxsize > limit) {
			//如果须要限制，就把贴图缩小到指定大小
			tex = GameLuaInterface.ScaleTextureBilinear(texori, ((float)limit)/maxsize);
		}
		//保存图片
		byte[] data = tex.EncodeToJPG();
		// Destroying tex covers both paths: unscaled, tex is texori; scaled, texori was already
		// destroyed by ScaleTextureBilinear.
		UnityEngine.Object.Destroy(tex);
		
		//写入到文件中
		bool saved = true;
		// A failed write is only logged; the callback still runs and receives saved = false.
		try
		{
			using (var fout = File.Open(filename, FileMode.Create,FileAccess.Write))
			{
				fout.Write(data, 0, data.Length);
			}
		}
		catch(Exception e)
		{
			Debug.Log("ScreenShot exception:" + e.ToString());
			saved = false;
		}
		
		//回调到调用端
		IntPtr L = wLua.L.L;
		// The callback is pushed from the registry and its reference released straight away, so
		// the registry slot is freed whether or not the callback runs.
		LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, callbackRef);
		LuaDLL.luaL_unref(L, LuaIndexes.LUA_REGISTRYINDEX, callbackRef);  /* free callback */
		// A nil value is popped to leave the Lua stack as it was.
		if(LuaDLL.lua_isnil(L,-1))
		{
			LuaDLL.lua_pop(L, 1);
		}
		else
		{
			LuaDLL.lua_pushboolean(L, saved);
			LuaDLL.lua_pushstring(L,filename);
			// The callback receives two arguments and its return values are discarded.
			wLua.L.PCall(2,0);
		}
	}
	
	/// <summary>
	/// Lua arguments: left, top, width, height, size limit (0 or less disables scaling), output
	/// file path and callback function.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int ScreenShot(IntPtr L)
	{
		int left = LuaDLL.lua_tointeger(L, 1);
		int top = LuaDLL.lua_tointeger(L, 2);
		int w = LuaDLL.lua_tointeger(L, 3);
		int h = LuaDLL.lua_tointeger(L, 4);
		int limit = LuaDLL.lua_tointeger(L, 5);
		// The rectangle must have a positive size and lie inside the screen.
		if( left < 0 || top < 0 || w <= 0 || h <= 0 ||
		    left + w > Screen.width || top + h > Screen.height )
		{
			LuaDLL.lua_pushstring(L,"ScreenShot: size params must valid number");
			LuaDLL.lua_error(L);
			return 0;
		}
		
		if(!LuaDLL.lua_isstring(L,6))
		{
			LuaDLL.lua_pushstring(L,"ScreenShot: #6 param must be string");
			LuaDLL.lua_error(L);
			return 0;
		}

		string filename = LuaDLL.lua_tostring(L,6);
		
		if (!LuaDLL.lua_isfunction(L, 7))
		{
			LuaDLL.lua_pushstring(L, "ScreenShot: #7 param must be function");
			LuaDLL.lua_error(L);
			return 0;
		}
		// luaL_ref pops the top value, so the callback is copied to the top first and argument 7
		// stays in place.
		LuaDLL.lua_pushvalue(L, 7);
        int callbackRef = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);
		
		// The capture runs later in a coroutine; no pixels are read during this call.
		EntryPoint.Instance.StartCoroutine(CutImage(left,top,w,h,filename,callbackRef,limit));

		//先返回true
		LuaDLL.lua_pushboolean(L,true);
		// True only means the capture was scheduled; whether the file was written is reported to
		// the callback.
		return 1;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int GetServerList(IntPtr L) {
		// Returns the server list string, or nil when the client has none.
		string str = LANRAREL.DirClient.GetInstance().GetServerList();
		if (str == null) {
			LuaDLL.lua_pushnil(L);
			return 1;
		}
		LuaDLL.lua_pushstring(L, str);
		return 1;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int RequestDirInfo(IntPtr L) {
		// Reads the address and port attributes of the dir_server platform config entry and starts
		// a request; it returns nothing, and the outcome is read through the DirClient queries in
		// this class.
		System.Security.SecurityElement se = PlatformConfig.GetConfig("dir_server");
		string addr = se.Attributes["address"].ToString();
		int port = Convert.ToInt32(se.Attributes["port"].ToString());
		LANRAREL.DirClient.RequestInfo(addr, port);
		return 0;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int HasGotDirInfo(IntPtr L) {
		bool got = LANRAREL.DirClient.GetInstance().HasGotInfo();
		LuaDLL.lua_pushboolean(L, got);
		return 1;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int GetDirVersion(IntPtr L) {
		// Returns the version string, or nil when the client has none.
		string str = LANRAREL.DirClient.GetInstance().GetVersion();
		if (str == null) {
			LuaDLL.lua_pushnil(L);
			return 1;
		}
		LuaDLL.lua_pushstring(L, str);
		return 1;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int GetLocalResourceVersion(IntPtr L) {
		// Returns a table with the local version number at index 1, as an array of one element.
		var ver = PatcherSpace.Patcher.instance().loadLocalVersion();
		LuaDLL.lua_newtable(L);
		LuaDLL.lua_pushinteger(L, ver.ver);
		LuaDLL.lua_rawseti(L, -2, 1);
		return 1;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int IsNoResourceUpdate(IntPtr L) {
		LuaDLL.lua_pushboolean(L, EntryPoint.Instance.IsNoResourceUpdate());
		return 1;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int ReadFileAllContent(IntPtr L) {
		if(!LuaDLL.lua_isstring(L,1))
		{
			LuaDLL.lua_pushstring(L,"ReadFileAllContent: #1 param must be string");
			LuaDLL.lua_error(L);
			return 0;
		}

		string filename = LuaDLL.lua_tostring(L,1);
		// Pushes the content with an explicit length so binary data with zero bytes arrives
		// intact; returns nil when the wrapper returns null.
		var bytes = AFileWrapper.af_ReadFileAllBytes(filename);
		if (bytes == null) {
			LuaDLL.lua_pushnil(L);
			return 1;
		}
		LuaDLL.lua_pushlstring(L, bytes, bytes.Length);
		return 1;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int DeleteFile(IntPtr L) {
		string path = LuaDLL.lua_tostring(L, 1);
        // Returns no values to Lua.
        File.Delete(path);
		return 0;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int HasDebugPath(IntPtr L) {
        bool success = System.IO.Directory.Exists(AFileWrapper.PckDebugDir);
		// True only when the debug directory exists and SepFile is set.
		LuaDLL.lua_pushboolean(L, success && EntryPoint.Instance.SepFile);
		return 1;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int IsiOSOfficial(IntPtr L) {
		LuaDLL.lua_pushboolean(L, EntryPoint.Instance.isiOSOfficial);
		return 1;
	}

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int IsOfficialEvaluation(IntPtr L)
    {
        LuaDLL.lua_pushboolean(L, EntryPoint.Instance.OfficialEvaluation);
        return 1;
    }

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int GetBrushListFlag(IntPtr L) {
		int flag = EntryPoint.Instance.GetBrushListFlag();
		LuaDLL.lua_pushinteger(L, flag);
		return 1;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int SetTerrainPixelError(IntPtr L) {
		// The value is ignored when there is no active terrain.
		float err = LuaDLL.lua_tofloat(L, 1);
		var terrain = Terrain.activeTerrain;
		if (terrain != null) {
			terrain.heightmapPixelError = err;
		}
		return 0;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int md5(IntPtr L) {
		// Reads the argument as raw bytes; nil is returned when argument 1 is not a string.
		byte[] buff = LuaDLL.lua_tolstring(L, 1);
		if (buff == null) {
			LuaDLL.lua_pushnil(L);
			return 1;
		}
		// The hasher is created once on first use and kept in a static field for later calls.
		if (m_md5 == null) {
			m_md5 = ObveTec.Crypto.MD5.Create();
		}
		// The digest is turned into uppercase hex without separators: bytes 0x0A, 0xFF give
		// "0A-FF" from BitConverter, then "0AFF"; a 16-byte MD5 gives 32 characters.
		string strMD5 = BitConverter.ToString(m_md5.ComputeHash(buff)).Replace("-", string.Empty).ToUpper();
		LuaDLL.lua_pushstring(L, strMD5);
		return 1;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int gifConvertPng(IntPtr L)
    {
        string path = LuaDLL.lua_tostring(L, 1);
        // Pushes back the count returned by the wrapper for the given path.
        int count = AFileWrapper.gifConvertPng(path);
        LuaDLL.lua_pushinteger(L, count);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int getTextureAssetCacheCount(IntPtr L)
    {
        // The texture predicate is created on the first call and cached in m_isTexture; only
        // cached resources that are Textures are counted.
        var count = AssetUtility.ResourceManager.GetResourceCacheCount(m_isTexture ?? (m_isTexture = asset => asset is Texture));
        LuaDLL.lua_pushnumber(L, count);
        return 1;
    }


    /// <summary>
    /// Waits for the download, writes the bytes to filename, then calls the callback with (success,
    /// url, filename, ByteArray or nil).
    /// </summary>
    private static IEnumerator downLoadCoroutine(WWW www,string url,string filename,int callbackRef)
	{
		yield return www;

		IntPtr L = wLua.L.L;
		LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, callbackRef);
        LuaDLL.luaL_unref(L, LuaIndexes.LUA_REGISTRYINDEX, callbackRef);  /* free callback */
		if(LuaDLL.lua_isnil(L,-1))
		{
			LuaDLL.lua_pop(L, 1);
		}
		else
		{
			// Success needs both a finished request and an empty error string.
			bool noerror = String.IsNullOrEmpty(www.error);
			bool success = www.isDone && noerror;
			LuaDLL.lua_pushboolean(L, success);
			LuaDLL.lua_pushstring(L, url);
			LuaDLL.lua_pushstring(L, filename);
			if (success) {
				try
				{
					//创建文件
					using (FileStream fs = File.Open(filename, FileMode.Create))
					{
						// On this branch success is set to false, but the boolean already pushed
						// for the callback stays unchanged.
						if (fs == null)
						{
							//返回
							success = false;
							Debug.Log("download failed to create file:" + filename);
						}
						else
						{
							//写入到文件
							fs.Write(www.bytes, 0, www.bytes.Length);
							//关闭
							fs.Close();
						}
					}
				}
				catch(Exception e)
				{
                    // A write failure after a successful download still passes the downloaded data
                    // to the callback.
                    Debug.Log("download exception:" + e.ToString());
					success = false;
					// The callback's first argument tells that the file was not saved.
					LuaDLL.lua_pushboolean(L, false);
					// The stack holds callback, success, url, filename, false; lua_replace moves
					// the new false into the success slot, giving callback, false, url, filename.
					LuaDLL.lua_replace(L, -4);
				}
                // Pushed whether or not the file was saved, as the fourth callback argument.
                var bytes = new ByteArray(www.bytes);
				LuaStatic.addGameObject2Lua(L, bytes, "ByteArray");
			} else {
                Debug.Log( url + "  download error:" + www.isDone + "  " + www.error);
				// A failed download passes nil as the fourth argument.
				LuaDLL.lua_pushnil(L);
			}
			wLua.L.PCall(4,0);
		}
	}
	
	/// <summary>
	/// Lua arguments: URL, target file path and callback. Returns false without raising when the
	/// WWW request cannot be created.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int downLoadUrl(IntPtr L)
	{
		if(!LuaDLL.lua_isstring(L,1))
		{
			LuaDLL.lua_pushstring(L,"downLoadUrl: #1 param must be string");
			LuaDLL.lua_error(L);
			return 0;
		}

		string url = LuaDLL.lua_tostring(L,1);
		WWW www = null;
		try {
			// The request starts before arguments 2 and 3 are checked, so those error paths
			// dispose it first.
			www = new WWW(url);
		} catch(Exception e) {
			Debug.LogWarning(e.Message);
			LuaDLL.lua_pushboolean(L, false);
			return 1;
		}
		
		if(!LuaDLL.lua_isstring(L,2))
		{
			www.Dispose();
			LuaDLL.lua_pushstring(L,"downLoadUrl: #2 param must be string");
			LuaDLL.lua_error(L);
			return 0;
		}
		
		string filename = LuaDLL.lua_tostring(L,2);
		
		if (!LuaDLL.lua_isfunction(L, 3))
		{
			www.Dispose();
			LuaDLL.lua_pushstring(L, "downLoadUrl: #3 param must be function");
			LuaDLL.lua_error(L);
			return 0;
		}
		LuaDLL.lua_pushvalue(L, 3);
        int callbackRef = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);
		
		// Returns true once the download is scheduled; the file outcome is reported to the
		// callback.
		EntryPoint.Instance.StartCoroutine(downLoadCoroutine(www,url,filename,callbackRef));
		LuaDLL.lua_pushboolean(L, true);
		return 1;
	}

	/// <summary>
	/// Calls the callback with (success, url, filename, response text on success or error text on
	/// failure).
	/// </summary>
	private static IEnumerator uploadCoroutine(WWW www,string url,string filename,int callbackRef)
	{
		yield return www;
		
		IntPtr L = wLua.L.L;
		LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, callbackRef);
        LuaDLL.luaL_unref(L, LuaIndexes.LUA_REGISTRYINDEX, callbackRef);  /* free callback */
		if(LuaDLL.lua_isnil(L,-1))
		{
			LuaDLL.lua_pop(L, 1);
		}
		else
		{
			bool noerror = String.IsNullOrEmpty(www.error);
			bool success = www.isDone && noerror;
			LuaDLL.lua_pushboolean(L, success);
			LuaDLL.lua_pushstring(L, url);
			LuaDLL.lua_pushstring(L, filename);
			LuaDLL.lua_pushstring(L, !success ? www.error : www.text);
			wLua.L.PCall(4,0);
		}
	}

	/// <summary>
	/// Lua arguments: URL, a name that is only passed back to the callback, a ByteArray with the
	/// data and a callback function.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int upLoadFile(IntPtr L) {
		if(!LuaDLL.lua_isstring(L,1)) {
			LuaDLL.lua_pushstring(L,"upLoadFile: #1 param must be string");
			LuaDLL.lua_error(L);
			return 0;
		}
		
		string url = LuaDLL.lua_tostring(L,1);

		if(!LuaDLL.lua_isstring(L,2)) {
			LuaDLL.lua_pushstring(L,"upLoadFile: #2 param must be string");
			LuaDLL.lua_error(L);
			return 0;
		}
		
		string filename = LuaDLL.lua_tostring(L,2);

        ByteArray byte_data_array = null;
        byte[] byte_data = null;

        // Only a ByteArray userdata is accepted; any other value leaves byte_data null and raises
        // an error.
        if (LuaDLL.lua_isuserdata(L, 3))
        {
            byte_data_array = Funcs.GetObj(L, 3) as ByteArray;
            if (byte_data_array != null)
            {
                byte_data = byte_data_array.bytes;
            }
        }

        if (byte_data == null) {
			LuaDLL.lua_pushstring(L,"upLoadFile: #3 param must be ByteArray");
			LuaDLL.lua_error(L);
			return 0;
		}
		
		if (!LuaDLL.lua_isfunction(L, 4)) {
			LuaDLL.lua_pushstring(L, "upLoadFile: #4 param must be function");
			LuaDLL.lua_error(L);
			return 0;
		}
		// The callback reference is taken before the request is built, so the failure path below
		// must release it.
		LuaDLL.lua_pushvalue(L, 4);
        int callbackRef = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);

		WWW www = null;
		try {
			WWWForm form = new WWWForm();
			// The data is posted as a form with a text field Name = "uploadfile" and a binary
			// field named "post".
			form.AddField("Name","uploadfile");
			form.AddBinaryData("post",byte_data);
			
			www = new WWW(url,form);
		} catch(Exception e) {
			Debug.LogWarning(e.Message);
			LuaDLL.luaL_unref(L, LuaIndexes.LUA_REGISTRYINDEX, callbackRef);
			LuaDLL.lua_pushboolean(L, false);
			return 1;
		}
		
		EntryPoint.Instance.StartCoroutine(uploadCoroutine(www,url,filename,callbackRef));
		LuaDLL.lua_pushboolean(L, true);
		return 1;
	}

	/// <summary>
	/// Shared by httpPost and httpPostForm; calls the callback with (success, url, postId,
	/// ByteArray of the response body or error string).
	/// </summary>
	private static IEnumerator httpPostCoroutine(WWW www,string url,string postId,int callbackRef)
	{
		yield return www;
		
		IntPtr L = wLua.L.L;
		LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, callbackRef);
        LuaDLL.luaL_unref(L, LuaIndexes.LUA_REGISTRYINDEX, callbackRef);  /* free callback */
		if(LuaDLL.lua_isnil(L,-1))
		{
			LuaDLL.lua_pop(L, 1);
		}
		else
		{
			bool noerror = String.IsNullOrEmpty(www.error);
			bool success = www.isDone && noerror;
			LuaDLL.lua_pushboolean(L, success);
			LuaDLL.lua_pushstring(L, url);
			LuaDLL.lua_pushstring(L, postId);
			if (success) {
                var bytes = new ByteArray(www.bytes);
                LuaStatic.addGameObject2Lua(L, bytes, "ByteArray");
            } else {
                Debug.Log( url + "  httpPost error:" + www.isDone + "  " + www.error);
                LuaDLL.lua_pushstring(L, www.error);
			}
			wLua.L.PCall(4,0);
		}
	}
	
	/// <summary>
	/// Lua arguments: URL, postId (passed back to the callback), body as a ByteArray or Lua string,
	/// callback function and an optional table of request headers.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int httpPost(IntPtr L) {
		if(!LuaDLL.lua_isstring(L,1) || !LuaDLL.lua_isstring(L,2)) {
			LuaDLL.lua_pushstring(L,"HttpPost:#1 #2 must be a string");
			LuaDLL.lua_error(L);
			return 0; 
		}
		string url = LuaDLL.lua_tostring(L,1);
		string postId = LuaDLL.lua_tostring(L,2);
		
		byte[] postData = null;
        ByteArray byte_data;

		if (LuaDLL.lua_isuserdata(L, 3)) {
            byte_data = Funcs.GetObj(L, 3) as ByteArray;
            if (byte_data != null)
            {
                postData = byte_data.bytes;
            }
		} else if (LuaDLL.lua_isstring(L,3)) {
			// A Lua string body is taken as raw bytes, so binary strings are sent unchanged.
			postData = LuaDLL.lua_tolstring(L,3);
		}
		if (postData == null) {
			LuaDLL.lua_pushstring(L,"HttpPost: #3 param must be ByteArray");
			LuaDLL.lua_error(L);
			return 0;
		}
		
		if (!LuaDLL.lua_isfunction(L, 4)) {
			LuaDLL.lua_pushstring(L, "httpPost: #4 param must be function");
			LuaDLL.lua_error(L);
			return 0;
		}
		LuaDLL.lua_pushvalue(L, 4);
        int callbackRef = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);

        Dictionary<string, string> headers = null;
        // #5 Http请求头table eg {["X-Event-Header"]="tlogService", ["Content-Type"]="json"}
        int top = LuaDLL.lua_gettop(L);
		// Headers are read only when a fifth argument exists and is a table; otherwise the request
		// is sent without custom headers.
		if (top >= 5 && LuaDLL.lua_istable(L, 5)) {
			headers = new Dictionary<string, string>();
			// A copy of the table goes on top and nil is pushed as the starting key, so during
			// iteration the table sits at -2.
			LuaDLL.lua_pushvalue(L, 5);
			LuaDLL.lua_pushnil(L);
			while (LuaDLL.lua_next(L, -2) != 0)
			{
				var key = LuaDLL.lua_tostring(L, -2);
				var value = LuaDLL.lua_tostring(L, -1);
				headers[key] = value;
				// Only the value is popped; the key stays on top for the next lua_next call.
				LuaDLL.lua_pop(L, 1);
			}
			// Pops the table copy once lua_next has popped the last key, restoring the stack.
			LuaDLL.lua_pop(L, 1);
		}

		WWW www = null;
		try {
			if (headers == null) {
				www = new WWW(url, postData);
			} else {
				www = new WWW(url, postData, headers);
			}
		} catch(Exception e) {
			Debug.LogWarning(e.Message);
			LuaDLL.luaL_unref(L, LuaIndexes.LUA_REGISTRYINDEX, callbackRef);
			LuaDLL.lua_pushboolean(L, false);

			return 1;
		}
		
		EntryPoint.Instance.StartCoroutine(httpPostCoroutine(www, url, postId, callbackRef));
		LuaDLL.lua_pushboolean(L, true);
		return 1;
	}
	
	[MonoPInvokeCallback(typeof(LuaCSFunction))] 
	public static int httpPostForm(IntPtr L) {
		if(!LuaDLL.lua_isstring(L,1) || !LuaDLL.lua_isstring(L,2)) { 
			LuaDLL.lua_pushstring(L,"HttpPost:#1 #2 must be a string");
			LuaDLL.lua_error(L);
			return 0; 
		}
		string url = LuaDLL.lua_tostring(L,1);
		string postId = LuaDLL.lua_tostring(L,2);
		
		int count = LuaDLL.lua_gettop(L);
		if (count < 3 || !LuaDLL.lua_istable(L, 3)) {
			LuaDLL.lua_pushstring(L, "HttpPostForm: #3 param must be table");
			LuaDLL.lua_error(L);
			return 0;
		}
		WWWForm form = new WWWForm();
		
		LuaDLL.lua_pushvalue(L, 3);
		LuaDLL.lua_pushnil(L);
        while (LuaDLL.lua_next(L, -2) != 0)
		{
            string key = string.Empty;
            string validateValues = string.Empty;
			byte[] postData = null;
            key = LuaDLL.lua_tostring(L, -2);
            // lua_isstring also accepts numbers, so numeric values are sent as their text form.
            if (LuaDLL.lua_isstring(L, -1))
            {
                validateValues = LuaDLL.lua_tostring(L, -1);
            }
            else if (LuaDLL.lua_isuserdata(L, -1))
            {
                ByteArray byte_data = Funcs.GetObj(L, -1) as ByteArray;
                if (byte_data != null)
                {
                    postData = byte_data.bytes;
                }
            }
            else {
                LuaDLL.lua_pushstring(L, "HttpPost: #3 param's item must be ByteArray or string");
                LuaDLL.lua_error(L);
                return 0;
            }

            // A userdata that is not a ByteArray leaves postData null, so its key is added as a
            // text field with an empty value.
            if (postData == null)
            {
                form.AddField(key, validateValues);
            }
            else {
                form.AddBinaryData(key, postData);
            }
            
			LuaDLL.lua_pop(L, 1);
		}
		LuaDLL.lua_pop(L, 1);
		
		// The callback is checked only after the whole table has been turned into the form.
		if (!LuaDLL.lua_isfunction(L, 4)) {
			LuaDLL.lua_pushstring(L, "httpPost: #4 param must be function");
			LuaDLL.lua_error(L);
			return 0;
		}
		LuaDLL.lua_pushvalue(L, 4);
        int callbackRef = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);

		WWW www = null;
		try {
			www = new WWW(url, form);
		} catch(Exception e) {
			Debug.LogWarning(e.Message);
			LuaDLL.luaL_unref(L, LuaIndexes.LUA_REGISTRYINDEX, callbackRef);
			LuaDLL.lua_pushboolean(L, false);
			return 1;
		}
		
		EntryPoint.Instance.StartCoroutine(httpPostCoroutine(www, url, postId, callbackRef));
		LuaDLL.lua_pushboolean(L, true);
		return 1;
	}
	
	private static IEnumerator LoadTextureCoroutine(WWW www,string imgPath,int callbackRef)
	{
		yield return www;
		
		IntPtr L = wLua.L.L;
		LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, callbackRef);
        LuaDLL.luaL_unref(L, LuaIndexes.LUA_REGISTRYINDEX, callbackRef);  /* free callback */
		if(LuaDLL.lua_isnil(L,-1))
		{
			LuaDLL.lua_pop(L, 1);
		}
		else
		{
			bool noerror = String.IsNullOrEmpty(www.error);
			bool success = www.isDone && noerror;
			LuaDLL.lua_pushboolean(L, success);
			LuaDLL.lua_pushstring(L, imgPath);
			if (!success) {
                Debug.Log("download error:" + www.isDone + "  " + www.error);
				LuaDLL.lua_pushnil(L);
			} else {
                var bytes = new ByteArray(www.bytes);
                LuaStatic.addGameObject2Lua(L, bytes, "ByteArray");
            }
			wLua.L.PCall(3,0);
		}
	}
	
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int LoadTexture(IntPtr L)
	{
		if(!LuaDLL.lua_isstring(L,1))
		{
			LuaDLL.lua_pushstring(L,"LoadTexture: #1 param must be string");
			LuaDLL.lua_error(L);
			return 0;
		}
		string imgPath = "file://" + LuaDLL.lua_tostring(L,1);
		WWW www = null;
		try {
			www = new WWW(imgPath);
		} catch(Exception e) {
			Debug.LogWarning(e.Message);
			LuaDLL.lua_pushboolean(L, false);
			return 1;
		}
		
		// The callback is the second argument; the request already exists, so it is disposed
		// before raising the error.
		if (!LuaDLL.lua_isfunction(L, 2))
		{
			www.Dispose();
			LuaDLL.lua_pushstring(L, "LoadTexture: #3 param must be function");
			LuaDLL.lua_error(L);
			return 0;
		}
		LuaDLL.lua_pushvalue(L, 2);
        int callbackRef = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);
		
		EntryPoint.Instance.StartCoroutine(LoadTextureCoroutine(www,imgPath,callbackRef));

		//先返回true
		LuaDLL.lua_pushboolean(L,true);
		return 1;
	}

	/// <summary>
	/// Returns the world position of the GameObject in argument 1 as three numbers x, y and z.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int RawGetPosition(IntPtr L) { //lua调用c#获得gameobject.position属性
		IntPtr userData = LuaDLL.lua_touserdata(L, 1);
		
		GameObject obj = null;
		object temp;
		// When no object is found for the userdata, a traceback message is pushed and raised as a
		// Lua error.
		if (LuaStatic.GetObj(userData, out temp))
		{
			obj = (GameObject)temp;
		}
		else
		{
			LuaStatic.traceback(L, "Lua traceback:");
			LuaDLL.lua_error(L);
			return 1;
		}
		
		Vector3 v = obj.transform.position;
		
		LuaDLL.lua_pushnumber(L, v.x);
		LuaDLL.lua_pushnumber(L, v.y);
		LuaDLL.lua_pushnumber(L, v.z);
		return 3;
	}
}
