-- The globals EntryPoint and the C# side call. This port ships the plainest working game: it
-- prints what it is handed, so a run shows each step.
local frames = 0

function SetUserName(user, password, ip, port)
    print("SetUserName", user, password, ip, port)
end

function SetCreateConsole(create)
    print("SetCreateConsole", create)
end

function GetGameDataSendFilter()
    print("GetGameDataSendFilter")
    return {}
end

function GetDontReleaseResPath()
    print("GetDontReleaseResPath")
    return {}
end

function StartGame()
    local config = require "EntryPointConfig"
    print("StartGame", config.AssetsPath, config.LuaPath, config.SepFile)
end

function TickGame(dt)
    frames = frames + 1
    print("TickGame", frames, dt)
end

function LateTickGame(dt)
end

function OnApplicationPause(paused)
    print("OnApplicationPause", paused)
end

function OnReturnFunction(down)
    print("OnReturnFunction", down)
end

function OnMainCameraEndOp(move, yaw, pitch)
    print("OnMainCameraEndOp", move, yaw, pitch)
end

function OnCGLuaEvent(event)
    print("OnCGLuaEvent", event.type)
end

function ProcessGameDataSend(id, reader, delay)
    print("ProcessGameDataSend", id, delay)
end

function OnObjectMove(delay, id, x, y, z, dir, mode, speed)
    print("OnObjectMove", id, x, y, z, dir, mode, speed)
end

function OnObjectTurn(delay, id, dir, speed)
    print("OnObjectTurn", id, dir, speed)
end
