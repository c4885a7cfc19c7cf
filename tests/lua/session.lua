-- The game-data handlers: prtc[name] lists each call's arguments as one string, tables flattened
-- with sorted keys; prtcreaders keeps the BinaryReaders handed to ProcessGameDataSend.
prtc = prtc or {}
prtcreaders = prtcreaders or {}

local function flat(v)
    if type(v) == "userdata" then return "userdata" end
    if type(v) ~= "table" then return tostring(v) end
    local keys, s = {}, {}
    for k in pairs(v) do keys[#keys + 1] = k end
    table.sort(keys, function(a, b) return tostring(a) < tostring(b) end)
    for _, k in ipairs(keys) do s[#s + 1] = k .. "=" .. flat(v[k]) end
    return "{" .. table.concat(s, " ") .. "}"
end

local function keep(name)
    _G[name] = function(...)
        local a = {}
        for i = 1, select("#", ...) do a[i] = flat((select(i, ...))) end
        prtc[name] = prtc[name] or {}
        prtc[name][#prtc[name] + 1] = table.concat(a, ",")
        if name == "ProcessGameDataSend" then prtcreaders[#prtcreaders + 1] = (select(2, ...)) end
    end
end

for _, name in ipairs({ "OnObjectMove", "OnPlayerTeamFollowMove", "OnPlayerEnterTeamFollow",
    "OnPlayerLeaveTeamFollow", "OnObjectTurn", "OnObjectNotifyPropDelta", "OnObjectPerformSkill",
    "OnObjectBeAttacked", "OnObjectStopSession", "ProcessGameDataSend" }) do
    keep(name)
end
