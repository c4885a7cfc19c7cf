/*
 * Static Lua callbacks of the LuaCSFunction shape: each reads its arguments from the Lua stack of
 * L, acts on Unity objects or game managers, pushes any results and returns how many it pushed.
 * Userdata arguments are resolved to C# objects through LuaStatic.GetObj, and a failed lookup
 * raises a Lua error with a traceback. OnPrtc_GameDataSend is the central path for incoming
 * packets. It unpacks a session object, reads a 16-bit protocol id, then either decodes known ids
 * into arguments or tables for named Lua globals or hands a BinaryReader to ProcessGameDataSend.
 * When m_bProtoStaticEnable is set, it also tallies per-id counts and elapsed milliseconds in
 * protocols and proto_times, while registry references keep Lua values reachable from C#
 * components and delegates.
 */
using System;
using System.IO;
using UnityEngine;
using System.Collections;
using LuaInterface;

using LANRAREL;

public partial class GameLuaInterface{


	/// <summary>
	/// Lua arguments are 1: any value to keep, 2: GameObject userdata, 3: player flag; it adds an
	/// ECObjectComponent to the object and gives it the registry reference to argument 1.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int AddECObjectComponent(IntPtr L){
		LuaInterface.LuaDLL.lua_pushvalue(L, 1);
		// Copying argument 1 and storing it in the registry keeps that Lua value alive after this
		// call returns, and refIndex is how the component finds it again.
		int refIndex = LuaInterface.LuaDLL.luaL_ref(L, LuaInterface.LuaIndexes.LUA_REGISTRYINDEX);
		
		IntPtr goParam = LuaInterface.LuaDLL.lua_touserdata(L, 2);
		UnityEngine.GameObject go = null;
		object obj = null;
		if(LuaInterface.LuaStatic.GetObj(goParam, out obj)){
			go = (UnityEngine.GameObject)obj;
		}else{
			// The component was never created, so the reference is released here before raising;
			// otherwise the registry slot would stay taken.
			LuaInterface.LuaDLL.luaL_unref(L, LuaInterface.LuaIndexes.LUA_REGISTRYINDEX, refIndex);
			LuaInterface.LuaStatic.traceback(L, "Lua traceback:");
			LuaInterface.LuaDLL.lua_error(L);
			
			return 1;
		}
		
		// lua_toboolean yields false for nil or a missing third argument, so omitting it gives a
		// non-player component.
		bool bPlayer = LuaInterface.LuaDLL.lua_toboolean(L, 3);
		
		ECObjectComponent comp = go.AddComponent<ECObjectComponent>();
		comp.InitObjRef(refIndex, bPlayer);
		return 0;
	}
	
	
	
	/// <summary>
	/// Nil clears all lightmaps; a table of Texture2D userdata replaces them, each becoming
	/// lightmapFar with lightmapNear null, in lua_next traversal order.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int SetLightmaps(IntPtr L){
		
		if (LuaInterface.LuaDLL.lua_isnil(L, 1))
		{
			// An empty array rather than null is assigned when clearing.
			UnityEngine.LightmapSettings.lightmaps = new UnityEngine.LightmapData[0];
			return 0;
		}
		
		if (!LuaInterface.LuaDLL.lua_istable(L, 1))
		{
			LuaInterface.LuaDLL.lua_pushstring(L, "SetLightmaps: param 1 must be table");
			LuaInterface.LuaDLL.lua_error(L);
			return 1;
		}
		
		ArrayList arrLightmapList = new ArrayList();
		// Nil is the starting key that lua_next needs to begin walking the table at index 1.
		LuaInterface.LuaDLL.lua_pushnil(L);
		int index = 0;
		while(LuaInterface.LuaDLL.lua_next(L, 1) != 0)
		{
			// index counts every entry, skipped ones too, so a Material as the third entry logs
			// "#3" and the result array has one fewer element than the table.
			index++;
			IntPtr param1 = LuaInterface.LuaDLL.lua_touserdata(L, -1);
			UnityEngine.Texture2D texture2D = null;
			object obj = null;
			if (LuaInterface.LuaStatic.GetObj(param1, out obj))
			{
				// The check compares the runtime type name only; entries of another type are
				// logged and left out instead of raising an error.
				if (obj.GetType().Name != "Texture2D")
				{
					string format = string.Format("SetLightmaps #{0} must be a Texture2D", index);
					UnityEngine.Debug.Log(format);
				}
				else
				{
					texture2D = obj as UnityEngine.Texture2D;
					UnityEngine.LightmapData par = new UnityEngine.LightmapData();
					par.lightmapNear = null;
					par.lightmapFar = texture2D;
					arrLightmapList.Add(par);
				}
			}else{
				// An entry that GetObj cannot resolve aborts the whole call, and LightmapSettings
				// keeps its previous lightmaps because assignment happens only after the loop.
				LuaInterface.LuaStatic.traceback(L, "Lua traceback:");
				LuaInterface.LuaDLL.lua_error(L);
				
				return 1;
			}
			
			// Popping the value leaves the key on top, which lua_next requires for the next step.
			LuaInterface.LuaDLL.lua_pop(L, 1);
		}

		UnityEngine.LightmapSettings.lightmaps = (UnityEngine.LightmapData[])arrLightmapList.ToArray(typeof(UnityEngine.LightmapData));
		
		return 0;
	}
	
	
	
	/// <summary>
	/// Returns two 16-bit values: local epoch milliseconds plus the offset in argument 1, and
	/// milliseconds since start, each keeping only the low 16 bits.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int GetServerSendTime(IntPtr L){
		
		double param1 = LuaInterface.LuaDLL.lua_tonumber(L, 1);
		// The unchecked cast truncates, so 70000 becomes 70000 − 65536 = 4464.
		ushort setServerTimeEpoch = (ushort)(long)(ECTimeManager.GetMillisecondsFromEpoch() + param1);
		// The mask keeps the low 16 bits, so 65537 ms since start gives 1.
		ushort deltaServerStart = (ushort)((long)ECTimeManager.GetMillisecondsFromStart() & 0xFFFF);
		LuaInterface.LuaDLL.lua_pushnumber(L, setServerTimeEpoch);
		LuaInterface.LuaDLL.lua_pushnumber(L, deltaServerStart);
		return 2;
	}
	
	
	
	/// <summary>
	/// Argument 1 minus local epoch milliseconds becomes the shared ECTimeManager.ServerDeltaTime
	/// and is also returned; 1,000,500 against 1,000,000 gives 500.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int GetServerDeltaTime(IntPtr L){
		
		double param1 = LuaInterface.LuaDLL.lua_tonumber(L, 1);
		double deltaServerTime = param1 - ECTimeManager.GetMillisecondsFromEpoch();
		ECTimeManager.ServerDeltaTime = deltaServerTime;
		LuaInterface.LuaDLL.lua_pushnumber(L, deltaServerTime);
		return 1;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int AddSleepTimeoutController(IntPtr L){
		
		// Returns the new controller id that Set and Remove below expect as their first argument.
		LuaInterface.LuaDLL.lua_pushinteger(L, SleepTimeoutManager.Instance.addController());
		return 1;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int SetSleepTimeoutController(IntPtr L){
		
		// lua_tointeger gives 0 for a non-numeric argument, so a missing id reaches the manager as
		// 0.
		int controllerId = LuaInterface.LuaDLL.lua_tointeger(L, 1);
		int controllerValue = LuaInterface.LuaDLL.lua_tointeger(L, 2);
		int sleepMode = LuaInterface.LuaDLL.lua_tointeger(L, 3);
		SleepTimeoutManager.Instance.setController(controllerId, controllerValue, sleepMode);
		return 0;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int RemoveSleepTimeoutController(IntPtr L){
		
		int controllerId = LuaInterface.LuaDLL.lua_tointeger(L, 1);
		SleepTimeoutManager.Instance.removeController(controllerId);
		return 0;
	}

	/// <summary>
	/// Resolves a CommonData userdata and returns its OctetsStream to Lua as a single
	/// "OctetsStream" userdata.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int GetProtoStream(IntPtr L){
		
		IntPtr param1 = LuaInterface.LuaDLL.lua_touserdata(L, 1);
		LANRAREL.CommonData sessData = null;
		object obj = null;
		
		if (LuaInterface.LuaStatic.GetObj(param1, out obj))	{
			sessData = (LANRAREL.CommonData)obj;
		}	else	{
			LuaInterface.LuaStatic.traceback(L, "Lua traceback:");
			LuaInterface.LuaDLL.lua_error(L);
			
			return 1;
		}
		
    	LANRAREL.Common.OctetsStream stream = sessData.GetData();
    	LuaInterface.LuaStatic.addGameObject2Lua(L, stream, "OctetsStream");
    	
		return 1;
	}
	
	
	/// <summary>
	/// Argument 1 is a CommonData userdata; its payload begins with a little-endian uint16 protocol
	/// id, and the bytes after it are read in exact field order per id, so each branch must read
	/// every field in sequence.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int OnPrtc_GameDataSend(IntPtr L)
	{
		IntPtr param1 = LuaInterface.LuaDLL.lua_touserdata(L, 1);
		
		LANRAREL.CommonData sessData = null;
		object obj = null;
		
		if (LuaInterface.LuaStatic.GetObj(param1, out obj))	{
			sessData = (LANRAREL.CommonData)obj;
		}else{
			LuaInterface.LuaStatic.traceback(L, "Lua traceback:");
			LuaInterface.LuaDLL.lua_error(L);
			
			return 1;
		}
		
		// Using data stream
		LANRAREL.Common.OctetsStream stream = sessData.GetData();
    	LANRAREL.Common.Octets octetsData = stream.unmarshal_Octets();
    	// The MemoryStream is limited to size() bytes of the buffer, so reading past the payload
    	// throws EndOfStreamException instead of returning stale bytes.
    	MemoryStream memStream = new MemoryStream(octetsData.buffer(), 0, octetsData.size());
    	BinaryReader br = new BinaryReader(memStream);

		ushort protoID = br.ReadUInt16();	// Protocol ID

		// netDelay stays 0 in this method and is passed as the first argument to every decoded
		// handler.
		double netDelay = 0;
		if (m_bProtoStaticEnable)
		{
			// Count per protocol id; creating the time entry here lets the update after dispatch
			// add to it without a missing-key check.
			if (!protocols.ContainsKey(protoID))
			{
				protocols[protoID] = 1;
			}
			else
			{
				protocols[protoID] = protocols[protoID] + 1;
			}
			
			if (!proto_times.ContainsKey(protoID))
			{
				proto_times[protoID] = 0.0;
			}
		}
	
		// Timing covers only the dispatch below, not the unpacking above.
		System.DateTime startTime = System.DateTime.Now;
		try
		{
		// The filter list is checked first, so an id listed there, even 26 or 117, goes to
		// ProcessGameDataSend with the reader still positioned just after the id.
		if (ECGameSession.GameDataSendFilterList.ContainsKey(protoID))
		{
			LuaInterface.LuaDLL.lua_getglobal(L, "ProcessGameDataSend");
			LuaInterface.LuaDLL.lua_pushnumber(L, protoID);
			LuaInterface.LuaStatic.addGameObject2Lua(L, br, "BinaryReader");
			LuaInterface.LuaDLL.lua_pushnumber(L, netDelay);
			
			// Call(3) invokes the function pushed first with the three values pushed after it.
			wLua.L.Call(3);
		}
    	else if (protoID == 26)
    	{
    		// Layout after the id: int32 role, three floats, then uint16 dir, mode and speed, 22
    		// bytes, forwarded as eight plain arguments.
    		int roleId = br.ReadInt32();
    		float pos_x = br.ReadSingle();
    		float pos_y = br.ReadSingle();
    		float pos_z = br.ReadSingle();
    		ushort dir = br.ReadUInt16();
    		ushort mode = br.ReadUInt16();
    		ushort speed = br.ReadUInt16();
    		LuaInterface.LuaDLL.lua_getglobal(L, "OnObjectMove");
    		LuaInterface.LuaDLL.lua_pushnumber(L, netDelay);
    		LuaInterface.LuaDLL.lua_pushnumber(L, roleId);
    		LuaInterface.LuaDLL.lua_pushnumber(L, pos_x);
    		LuaInterface.LuaDLL.lua_pushnumber(L, pos_y);
    		LuaInterface.LuaDLL.lua_pushnumber(L, pos_z);
    		LuaInterface.LuaDLL.lua_pushnumber(L, dir);
    		LuaInterface.LuaDLL.lua_pushnumber(L, mode);
    		LuaInterface.LuaDLL.lua_pushnumber(L, speed);
    		wLua.L.Call(8);
    	}
    	else if (protoID == 125)
    	{
    		// role move add from team follow or task escort.
    		int roleId = br.ReadInt32();
    		// Layout: int32 role, three floats, uint16 move mode, 18 bytes in all.
    		float pos_x = br.ReadSingle();
    		float pos_y = br.ReadSingle();
    		float pos_z = br.ReadSingle();
    		ushort nMoveMode = br.ReadUInt16();
    		LuaInterface.LuaDLL.lua_getglobal(L, "OnPlayerTeamFollowMove");
    		LuaInterface.LuaDLL.lua_pushnumber(L, netDelay);
    		LuaInterface.LuaDLL.lua_pushnumber(L, roleId);
    		LuaInterface.LuaDLL.lua_pushnumber(L, pos_x);
    		LuaInterface.LuaDLL.lua_pushnumber(L, pos_y);
    		LuaInterface.LuaDLL.lua_pushnumber(L, pos_z);
    		LuaInterface.LuaDLL.lua_pushnumber(L, nMoveMode);
    		wLua.L.Call(6);
    	}
		else if (protoID == 47)
		{
			// TeamFollowMember add
			int roleId = br.ReadInt32();
			// Ids 47 and 48 each carry one int32 role id and differ only in the Lua global they
			// call.
			LuaInterface.LuaDLL.lua_getglobal(L, "OnPlayerEnterTeamFollow");
			LuaInterface.LuaDLL.lua_pushnumber(L, netDelay);
			LuaInterface.LuaDLL.lua_pushnumber(L, roleId);
			wLua.L.Call(2);
		}
		else if (protoID == 48)
		{
			// TeamFollowMember leave
			int roleId = br.ReadInt32();
			LuaInterface.LuaDLL.lua_getglobal(L, "OnPlayerLeaveTeamFollow");
			LuaInterface.LuaDLL.lua_pushnumber(L, netDelay);
			LuaInterface.LuaDLL.lua_pushnumber(L, roleId);
			wLua.L.Call(2);
		}
		else if (protoID == 27)
		{
			// Layout: int32 object id, uint16 dir, uint16 speed.
			int objId = br.ReadInt32();
			ushort dir = br.ReadUInt16();
			ushort speed = br.ReadUInt16();
			LuaInterface.LuaDLL.lua_getglobal(L, "OnObjectTurn");
			LuaInterface.LuaDLL.lua_pushnumber(L, netDelay);
			LuaInterface.LuaDLL.lua_pushnumber(L, objId);
			LuaInterface.LuaDLL.lua_pushnumber(L, dir);
			LuaInterface.LuaDLL.lua_pushnumber(L, speed);
			wLua.L.Call(4);
		}
		else if (protoID == 36)
		{
			// NotifyPropDelta
			int roleId = br.ReadInt32();
			// The count is a signed byte, so zero or a negative value leaves the table empty and
			// reads no pairs.
			sbyte val_count = br.ReadSByte();
			LuaInterface.LuaDLL.lua_getglobal(L, "OnObjectNotifyPropDelta");
			LuaInterface.LuaDLL.lua_pushnumber(L, netDelay);
			LuaInterface.LuaDLL.lua_pushnumber(L, roleId);
			LuaInterface.LuaDLL.lua_newtable(L);
			int index = 1;
			// Pairs are stored flat, not nested: a count of 2 fills indexes 1–4 as type1, val1,
			// type2, val2.
			for(int i = 1; i <= val_count; ++i)
			{
				sbyte type = br.ReadSByte();
				LuaInterface.LuaDLL.lua_pushnumber(L, type);
				LuaInterface.LuaDLL.lua_rawseti(L, -2, index++);
				sbyte val = br.ReadSByte();
				LuaInterface.LuaDLL.lua_pushnumber(L, val);
				LuaInterface.LuaDLL.lua_rawseti(L, -2, index++);
			}
			wLua.L.Call(3);
		}
		else if (protoID == 86)
		{
			// OnObjectPerformSkill
			LuaInterface.LuaDLL.lua_getglobal(L, "OnObjectPerformSkill");
			// Everything goes into one table argument; extra_flag bits choose optional blocks:
			// 0x01 targets, 0x02 position, 0x04 dir, bit 3 persist (no bytes), bit 6 first perform
			// position plus target id. They are read in that order because the bytes follow it.
			LuaInterface.LuaDLL.lua_pushnumber(L, netDelay);
			LuaInterface.LuaDLL.lua_newtable(L);
			// The absolute index is kept because nested tables pushed later mean -2 no longer
			// points at this table.
			int PerformTable = LuaInterface.LuaDLL.lua_gettop(L);
			
			LuaInterface.LuaDLL.lua_pushnumber(L, br.ReadInt32());
			LuaInterface.LuaDLL.lua_setfield(L, -2, "who");
			LuaInterface.LuaDLL.lua_pushnumber(L, br.ReadUInt16());
			LuaInterface.LuaDLL.lua_setfield(L, -2, "skill");
			LuaInterface.LuaDLL.lua_pushnumber(L, br.ReadByte());
			LuaInterface.LuaDLL.lua_setfield(L, -2, "stage");
			ushort extra_flag = br.ReadUInt16();
			LuaInterface.LuaDLL.lua_pushnumber(L, extra_flag);
			LuaInterface.LuaDLL.lua_setfield(L, -2, "extra_flag");
		
			LuaInterface.LuaDLL.lua_newtable(L);
			// The target table is built even with no targets, so target_ids is always present,
			// empty when bit 0x01 is clear.
			int TargetTable = LuaInterface.LuaDLL.lua_gettop(L);
			// try parse target ids
			if ((extra_flag & 0x01) != 0)
			{
				// exist target ids
				int count = br.ReadByte();
				// The count is one unsigned byte, so at most 255 int32 ids follow, stored at
				// indexes 1..count.
				LuaInterface.LuaDLL.lua_pushnumber(L, count);
				LuaInterface.LuaDLL.lua_setfield(L, PerformTable, "target_count");
				for (int i = 1; i <= count; ++i)
				{
					LuaInterface.LuaDLL.lua_pushnumber(L, br.ReadInt32());
					LuaInterface.LuaDLL.lua_rawseti(L, TargetTable, i);
				}
			}
			else
			{
				// no target ids
				LuaInterface.LuaDLL.lua_pushnumber(L, 0.0);
				LuaInterface.LuaDLL.lua_setfield(L, PerformTable, "target_count");
			}
			// This setfield pops the target table, leaving PerformTable on top again.
			LuaInterface.LuaDLL.lua_setfield(L, PerformTable, "target_ids");

			// try parse pos
			bool hasPos = false;
			// Coordinates default to 0, so self_pos exists even when selfpos_change is false.
			float PosX = 0, PosY = 0, PosZ = 0;
			if ((extra_flag & 0x02) != 0)
			{
				// self pos changed
				hasPos = true;
				PosX = br.ReadSingle();
				PosY = br.ReadSingle();
				PosZ = br.ReadSingle();
			}
			LuaInterface.LuaDLL.lua_pushboolean(L, hasPos);
			LuaInterface.LuaDLL.lua_setfield(L, PerformTable, "selfpos_change");
			LuaInterface.LuaDLL.lua_newtable(L);
			int PerformPos = LuaInterface.LuaDLL.lua_gettop(L);
			LuaInterface.LuaDLL.lua_pushnumber(L, PosX);
			LuaInterface.LuaDLL.lua_setfield(L, PerformPos, "x");
			LuaInterface.LuaDLL.lua_pushnumber(L, PosY);
			LuaInterface.LuaDLL.lua_setfield(L, PerformPos, "y");
			LuaInterface.LuaDLL.lua_pushnumber(L, PosZ);
			LuaInterface.LuaDLL.lua_setfield(L, PerformPos, "z");
			LuaInterface.LuaDLL.lua_setfield(L, PerformTable, "self_pos");
			
			// try parse dir
			bool hasDir = false;
			// skillmove_dir is 0 when bit 0x04 is clear; selfdir_change tells the cases apart.
			ushort dir = 0;
			if ((extra_flag & 0x04) != 0)
			{
				// self dir changed
				hasDir = true;
				dir = br.ReadUInt16();
			}	
			LuaInterface.LuaDLL.lua_pushboolean(L, hasDir);
			LuaInterface.LuaDLL.lua_setfield(L, PerformTable, "selfdir_change");
			LuaInterface.LuaDLL.lua_pushnumber(L, dir);
			LuaInterface.LuaDLL.lua_setfield(L, PerformTable, "skillmove_dir");
			
			// try parse persistMove
			bool bPersist = false;
			if ((extra_flag & (1 << 3)) != 0)
				bPersist = true;
			
			LuaInterface.LuaDLL.lua_pushboolean(L, bPersist);
			LuaInterface.LuaDLL.lua_setfield(L, PerformTable, "persist_move");
			
			bool hasFirstPerformPos = false;
			int targetId = 0;
			if ((extra_flag & (1 << 6)) != 0)
			{
				// first perform pos
				hasFirstPerformPos = true;
				// The same position variables are reused for the first perform position, and
				// perform_target_id is 0 without bit 6.
				PosX = br.ReadSingle();
				PosY = br.ReadSingle();
				PosZ = br.ReadSingle();
				targetId = br.ReadInt32();
			}
			else
			{
				PosX = 0;
				PosY = 0;
				PosZ = 0;
			}
			LuaInterface.LuaDLL.lua_pushboolean(L, hasFirstPerformPos);
			LuaInterface.LuaDLL.lua_setfield(L, PerformTable, "has_firstperformpos");
			LuaInterface.LuaDLL.lua_pushnumber(L, targetId);
			LuaInterface.LuaDLL.lua_setfield(L, PerformTable, "perform_target_id");
			LuaInterface.LuaDLL.lua_newtable(L);
			int firstPerformPos = LuaInterface.LuaDLL.lua_gettop(L);
			LuaInterface.LuaDLL.lua_pushnumber(L, PosX);
			LuaInterface.LuaDLL.lua_setfield(L, firstPerformPos, "x");
			LuaInterface.LuaDLL.lua_pushnumber(L, PosY);
			LuaInterface.LuaDLL.lua_setfield(L, firstPerformPos, "y");
			LuaInterface.LuaDLL.lua_pushnumber(L, PosZ);
			LuaInterface.LuaDLL.lua_setfield(L, firstPerformPos, "z");
			LuaInterface.LuaDLL.lua_setfield(L, PerformTable, "perform_pos");
			
			wLua.L.Call(2);
		}
		else if (protoID == 117)
		{
			// OnObjectBeAttacked
			LuaInterface.LuaDLL.lua_getglobal(L, "OnObjectBeAttacked");
			// One table argument; the fixed header is uint16 tick, int32 attacker, int32 target,
			// float damage, uint16 skill, byte level, byte stage and uint32 flags, whose bits
			// choose the optional blocks after it.
			LuaInterface.LuaDLL.lua_pushnumber(L, netDelay);
			LuaInterface.LuaDLL.lua_newtable(L);
			int beAttackedTable = LuaInterface.LuaDLL.lua_gettop(L);
			
			// parse tick
			LuaInterface.LuaDLL.lua_pushnumber(L, br.ReadUInt16());
			// Relative -2 works here because only one value sits above the table; later blocks use
			// the absolute beAttackedTable.
			LuaInterface.LuaDLL.lua_setfield(L, -2, "tick");
			
			// parse attacker_id
			LuaInterface.LuaDLL.lua_pushnumber(L, br.ReadInt32());
			LuaInterface.LuaDLL.lua_setfield(L, -2, "attacker_id");
			
			// parse target_id
			LuaInterface.LuaDLL.lua_pushnumber(L, br.ReadInt32());
			LuaInterface.LuaDLL.lua_setfield(L, -2, "target_id");
			
			// parse damage
			LuaInterface.LuaDLL.lua_pushnumber(L, br.ReadSingle());
			LuaInterface.LuaDLL.lua_setfield(L, -2, "damage");
			
			// parse skill_id
			LuaInterface.LuaDLL.lua_pushnumber(L, br.ReadUInt16());
			LuaInterface.LuaDLL.lua_setfield(L, -2, "skill_id");
			
			// parse skill_level
			LuaInterface.LuaDLL.lua_pushnumber(L, br.ReadByte());
			LuaInterface.LuaDLL.lua_setfield(L, -2, "skill_level");
			
			// parse attack_stage
			LuaInterface.LuaDLL.lua_pushnumber(L, br.ReadByte());
			LuaInterface.LuaDLL.lua_setfield(L, -2, "attack_stage");
			
			// parse 32 flags
			uint flags = br.ReadUInt32();
			LuaInterface.LuaDLL.lua_pushnumber(L, flags);
			LuaInterface.LuaDLL.lua_setfield(L, -2, "flags");
			
			bool bMoved = false;
			// Bit 15 (0x8000) marks be_moved and bit 19 (0x80000) be_turned; neither reads bytes
			// by itself.
			if ((flags & 0x8000) != 0)
			{
				bMoved = true;
			}
			LuaInterface.LuaDLL.lua_pushboolean(L, bMoved);
			LuaInterface.LuaDLL.lua_setfield(L, -2, "be_moved");
			
			bool bTurned = false;
			if ((flags & 0x80000) != 0)
			{
				bTurned = true;
			}
			LuaInterface.LuaDLL.lua_pushboolean(L, bTurned);
			LuaInterface.LuaDLL.lua_setfield(L, -2, "be_turned");
			
			bool bHasPos = false;
			// Three floats follow if moved or bit 18 (0x40000) is set; the pos field is only
			// created then, so Lua should check has_pos first.
			if (bMoved || (flags & 0x40000) != 0)
			{
				bHasPos = true;
				float pos_x = br.ReadSingle();
				float pos_y = br.ReadSingle();
				float pos_z = br.ReadSingle();
				LuaInterface.LuaDLL.lua_newtable(L);
				int tablePos = LuaInterface.LuaDLL.lua_gettop(L);
				LuaInterface.LuaDLL.lua_pushnumber(L, pos_x);
				LuaInterface.LuaDLL.lua_setfield(L, tablePos, "x");
				LuaInterface.LuaDLL.lua_pushnumber(L, pos_y);
				LuaInterface.LuaDLL.lua_setfield(L, tablePos, "y");
				LuaInterface.LuaDLL.lua_pushnumber(L, pos_z);
				LuaInterface.LuaDLL.lua_setfield(L, tablePos, "z");
				LuaInterface.LuaDLL.lua_setfield(L, beAttackedTable, "pos");
			}	
			LuaInterface.LuaDLL.lua_pushboolean(L, bHasPos);
			LuaInterface.LuaDLL.lua_setfield(L, beAttackedTable, "has_pos");

			bool bHasDir = false;
			// A uint16 dir follows whenever the target was moved or turned, and the dir field
			// exists only then.
			if (bMoved || bTurned || (flags & 0x80000) != 0)
			{
				bHasDir = true;
				LuaInterface.LuaDLL.lua_pushnumber(L, br.ReadUInt16());
				LuaInterface.LuaDLL.lua_setfield(L, beAttackedTable, "dir");
			}
			LuaInterface.LuaDLL.lua_pushboolean(L, bHasDir);
			LuaInterface.LuaDLL.lua_setfield(L, beAttackedTable, "has_dir");

			bool bControled = false;
			byte type = 0;
			byte ctrl_type = 0;
			ushort ctrl_time = 0;
			byte move_stamp = 0;
			// Bit 16 (0x10000) adds five bytes: byte type, byte ctrl type, uint16 ctrl time, byte
			// move stamp; without it all four fields are sent as 0.
			if ((flags & 0x10000) != 0)
			{
				bControled = true;
				type = br.ReadByte();
				ctrl_type = br.ReadByte();
				ctrl_time = br.ReadUInt16();
				move_stamp = br.ReadByte();
			}
			LuaInterface.LuaDLL.lua_pushboolean(L, bControled);
			LuaInterface.LuaDLL.lua_setfield(L, beAttackedTable, "be_controled");
			LuaInterface.LuaDLL.lua_pushnumber(L, type);
			LuaInterface.LuaDLL.lua_setfield(L, beAttackedTable, "pre_ctrl_type");
			LuaInterface.LuaDLL.lua_pushnumber(L, ctrl_type);
			LuaInterface.LuaDLL.lua_setfield(L, beAttackedTable, "ctrl_type");
			LuaInterface.LuaDLL.lua_pushnumber(L, ctrl_time);
			LuaInterface.LuaDLL.lua_setfield(L, beAttackedTable, "ctrl_time");
			LuaInterface.LuaDLL.lua_pushnumber(L, move_stamp);
			LuaInterface.LuaDLL.lua_setfield(L, beAttackedTable, "move_stamp");

			bool bPofang = false;
			// The remaining flags read no bytes: bit 22 gives be_pofang, bit 10 be_crit, bit 12
			// be_parry, bit 13 be_broken_parry.
			if ((flags & (1 << 22)) != 0)
			{
				bPofang = true;
			}
			LuaInterface.LuaDLL.lua_pushboolean(L, bPofang);
			LuaInterface.LuaDLL.lua_setfield(L, beAttackedTable, "be_pofang");
			
			bool bCrit = false;
			if ((flags & (1 << 10)) != 0)
			{
				bCrit = true;
			}
			LuaInterface.LuaDLL.lua_pushboolean(L, bCrit);
			LuaInterface.LuaDLL.lua_setfield(L, beAttackedTable, "be_crit");
			
			bool bParry = false;
			if ((flags & (1 << 12)) != 0)
			{
				bParry = true;
			}
			LuaInterface.LuaDLL.lua_pushboolean(L, bParry);
			LuaInterface.LuaDLL.lua_setfield(L, beAttackedTable, "be_parry");
			
			bool bBrokenParry = false;
			if ((flags & (1 << 13)) != 0)
			{
				bBrokenParry = true;
			}
			LuaInterface.LuaDLL.lua_pushboolean(L, bBrokenParry);
			LuaInterface.LuaDLL.lua_setfield(L, beAttackedTable, "be_broken_parry");
			
			wLua.L.Call(2);
		}
		else if (protoID == 91)
		{
			// OnObjectStopSession
			int objId = br.ReadInt32();
			// Here the coordinates are read as uint16, not floats, and forwarded unchanged.
			ushort pos_x = br.ReadUInt16();
			ushort pos_y = br.ReadUInt16();
			ushort pos_z = br.ReadUInt16();
			LuaInterface.LuaDLL.lua_getglobal(L, "OnObjectStopSession");
			LuaInterface.LuaDLL.lua_pushnumber(L, netDelay);
			LuaInterface.LuaDLL.lua_pushnumber(L, objId);
			LuaInterface.LuaDLL.lua_pushnumber(L, pos_x);
			LuaInterface.LuaDLL.lua_pushnumber(L, pos_y);
			LuaInterface.LuaDLL.lua_pushnumber(L, pos_z);
			wLua.L.Call(5);
		}
		else if (protoID == 31)
		{
			// SynRealtime
			int start = br.ReadInt32();
			// Id 31 is not forwarded to Lua; the two int32 values and the session's receive time
			// go straight to TimeMgr.
			int end = br.ReadInt32();
			ECGame.Instance.TimeMgr.OnCmd_ServerTimeStamp(sessData.Syncinfo.RecvTime, start, end);
		}
		else
		{
			// Every unrecognized id gets the raw reader, positioned after the id, so Lua decodes
			// the rest.
			LuaInterface.LuaDLL.lua_getglobal(L, "ProcessGameDataSend");
			LuaInterface.LuaDLL.lua_pushnumber(L, protoID);
			LuaInterface.LuaStatic.addGameObject2Lua(L, br, "BinaryReader");
			LuaInterface.LuaDLL.lua_pushnumber(L, netDelay);
			
			wLua.L.Call(3);
		}
		}
		finally
		{
			// The session object is released after dispatch, also when a Lua handler raises an
			// error; that error skips the timing update.
			LuaInterface.LuaStatic.RemoveGameObject(param1);
		}
		// This update is reached only after a normal dispatch; the entry exists because it was
		// created before dispatch.
		if (m_bProtoStaticEnable)
		{
			proto_times[protoID] = proto_times[protoID] + (System.DateTime.Now - startTime).TotalMilliseconds;
		}
	
		return 0;
	}


	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int GetServerGMTTime(IntPtr L)
	{
		// Pushes the time manager's server time as an integer.
		LuaInterface.LuaDLL.lua_pushinteger(L, ECGame.Instance.TimeMgr.GetServerGMTTime());
		return 1;
	}
	
	
	
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int GetMillisecondsFromEpoch(IntPtr L){
		LuaInterface.LuaDLL.lua_pushnumber(L, ECTimeManager.GetMillisecondsFromEpoch());
		return 1;
	}
	
	
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int GetTickCount(IntPtr L){
		// Environment.TickCount is signed milliseconds since system start and turns negative after
		// about 24.9 days of uptime.
		LuaInterface.LuaDLL.lua_pushnumber(L, System.Environment.TickCount);
		return 1;
	}
	
	
	
	/// <summary>
	/// Returns half the round trip, in the units of Time.realtimeSinceStartup; while a keepalive
	/// awaits its reply it uses time elapsed since the send, e.g. last send 10.0 and receive 10.3
	/// give 0.15.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int GetPingTime(IntPtr L){
		float time = 0;
		if(LANRAREL.KeepAlive.IsSending){
			time = (Time.realtimeSinceStartup - LANRAREL.KeepAlive.Lastsend) / 2;
		}else{
			time = (LANRAREL.KeepAlive.LastReceive - LANRAREL.KeepAlive.Lastsend) / 2;
		}
		LuaInterface.LuaDLL.lua_pushnumber(L, time);
		return 1;
	}
	
	
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int SetMoveStampSn(IntPtr L){
		// The byte cast keeps the low 8 bits, so 257 becomes 1.
		ECTimeManager.MoveStampSn = (byte)LuaInterface.LuaDLL.lua_tointeger(L, 1);
		return 0;
	}
	
	
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int RestHostComponentInfo(IntPtr L) {
		ECHostComponentInfo.RestHostComponentInfo();
		return 0;
	}
	
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int PreloadHUDFont(IntPtr L)
	{
		// lua_isstring also accepts numbers, so numeric arguments pass and are converted to text
		// by lua_tostring.
		if (!LuaInterface.LuaDLL.lua_isstring(L, 1))
		{
			LuaInterface.LuaDLL.lua_pushstring(L, "PreloadHUDFont: param 1 must be string");
			LuaInterface.LuaDLL.lua_error(L);
			
			return 1;
		}
		
		if (!LuaInterface.LuaDLL.lua_isstring(L, 2))
		{
			LuaInterface.LuaDLL.lua_pushstring(L, "PreloadHUDFont: param 2 must be string");
			LuaInterface.LuaDLL.lua_error(L);
			
			return 1;
		}
		
		string strFontName = LuaInterface.LuaDLL.lua_tostring(L, 1);
		string strSerifName = LuaInterface.LuaDLL.lua_tostring(L, 2);
		
		HUDText2.CreateNGUIFont(strFontName, strSerifName);
		
		return 0;
	}
	
	
	/// <summary>
	/// Validates eight arguments in order (object, text, title, color, time, Vector3 table, two
	/// flags) and raises on the first mismatch, naming it; then forwards them to the object's
	/// ECObjectComponent.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int SetHudText(IntPtr L){
		// the 1st must be obj id
		if (!LuaInterface.LuaDLL.lua_isuserdata(L, 1))
		{
			LuaInterface.LuaDLL.lua_pushstring(L, "SetHudText: param 1 must be gameobject");
			LuaInterface.LuaDLL.lua_error(L);
			
			return 1;
		}
		
		// the 2nd must be string
		if (!LuaInterface.LuaDLL.lua_isstring(L, 2))
		{
			LuaInterface.LuaDLL.lua_pushstring(L, "SetHudText: param 2 must be string");
			LuaInterface.LuaDLL.lua_error(L);
			
			return 1;
		}

		// the 3rd must be string
		if (!LuaInterface.LuaDLL.lua_isstring(L, 3))
		{
			LuaInterface.LuaDLL.lua_pushstring(L, "SetHudText: param 3 must be string");
			LuaInterface.LuaDLL.lua_error(L);
			
			return 1;
		}
		
		// the 4th must be int
		if (!LuaInterface.LuaDLL.lua_isnumber(L, 4))
		{
			LuaInterface.LuaDLL.lua_pushstring(L, "SetHudText: param 4 must be int");
			LuaInterface.LuaDLL.lua_error(L);
			
			return 1;
		}
		
		// the 5th must be float
		if (!LuaInterface.LuaDLL.lua_isnumber(L, 5))
		{
			LuaInterface.LuaDLL.lua_pushstring(L, "SetHudText: param 5 must be float");
			LuaInterface.LuaDLL.lua_error(L);
			
			return 1;
		}
		
		// the 6th must be Vector3
		if (!LuaInterface.LuaDLL.lua_istable(L, 6))
		{
			LuaInterface.LuaDLL.lua_pushstring(L, "SetHudText: param 6 must be Vector3");
			LuaInterface.LuaDLL.lua_error(L);

			return 1;
		}
		
		// the 7th must be bool
		if (!LuaInterface.LuaDLL.lua_isboolean(L, 7))
		{
			LuaInterface.LuaDLL.lua_pushstring(L, "SetHudText: param 7 must be bool");
			LuaInterface.LuaDLL.lua_error(L);
			
			return 1;
		}
		
		// the 8th must be bool
		if (!LuaInterface.LuaDLL.lua_isboolean(L, 8))
		{
			LuaInterface.LuaDLL.lua_pushstring(L, "SetHudText: param 8 must be bool");
			LuaInterface.LuaDLL.lua_error(L);
			
			return 1;
		}

		// get the object
		IntPtr goParam = LuaInterface.LuaDLL.lua_touserdata(L, 1);
		UnityEngine.GameObject go = null;
		object obj = null;
		
		if (LuaInterface.LuaStatic.GetObj(goParam, out obj))
		{
			go = (UnityEngine.GameObject)obj;
		}
		else
		{
			LuaInterface.LuaStatic.traceback(L, "Lua traceback:");
			LuaInterface.LuaDLL.lua_error(L);
			
			return 1;
		}
		
		ECObjectComponent comp = go.GetComponent<ECObjectComponent>();
		// The object must already carry an ECObjectComponent, such as one added by
		// AddECObjectComponent; otherwise a traceback error is raised.
		if (comp == null)
		{
			LuaInterface.LuaStatic.traceback(L, "Lua traceback:");
			LuaInterface.LuaDLL.lua_error(L);
			
			return 1;
		}
		
		string text = LuaInterface.LuaDLL.lua_tostring(L, 2);
		string title = LuaInterface.LuaDLL.lua_tostring(L, 3);
		int color = (int)LuaInterface.LuaDLL.lua_tonumber(L, 4);
		float time = (float)LuaInterface.LuaDLL.lua_tonumber(L, 5);
		
		Vector3 v_pos;
		v_pos = LuaInterface.LuaStatic.ReadVector3FromLua(L, 6);
		
		bool isEnemy = LuaInterface.LuaDLL.lua_toboolean(L, 7);
		bool modeMyName = LuaInterface.LuaDLL.lua_toboolean(L, 8);
		
		comp.SetHudTextString(text, title, color, time, v_pos, isEnemy, modeMyName);
		
		return 0;
	}
	
	
	
	/// <summary>
	/// Stores the Lua function at nCallBackIndex in the registry and returns a delegate that, given
	/// a position, calls it with that position as one Vector3 argument.
	/// </summary>
	private static OnEntryDisappear SetEntryDisappearCallback(IntPtr L, int nCallBackIndex) {
		LuaInterface.LuaDLL.lua_pushvalue(L, nCallBackIndex);
		int callbackRef = LuaInterface.LuaDLL.luaL_ref(L, LuaInterface.LuaIndexes.LUA_REGISTRYINDEX);

		return delegate(Vector3 pos)
		{
			// If no Lua state is set, the delegate returns without touching the registry
			// reference.
			if (wLua.L == null)
				return;
			// The function is fetched and its registry slot released before the call, so the
			// stored function is dropped on the first run; the captured L must still be a live
			// state when the delegate runs.
			LuaInterface.LuaDLL.lua_rawgeti(L, LuaInterface.LuaIndexes.LUA_REGISTRYINDEX, callbackRef);
			LuaInterface.LuaDLL.luaL_unref(L, LuaInterface.LuaIndexes.LUA_REGISTRYINDEX, callbackRef);
			LuaInterface.LuaStatic.WriteVector3ToLua(L, pos);
			wLua.L.Call(1);
		};
	}
}
