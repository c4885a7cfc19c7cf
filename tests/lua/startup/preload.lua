-- The start-up test's game: prints what EntryPoint hands it and each tick.
local ticks = 0
function SetUserName(user, password, ip, port) print("startup SetUserName", user, password, ip, port) end
function SetCreateConsole(create) print("startup SetCreateConsole", create) end
function GetGameDataSendFilter() print("startup GetGameDataSendFilter") return { 7, 9 } end
function GetDontReleaseResPath() print("startup GetDontReleaseResPath") return { "x" } end
function StartGame()
    local c = require "EntryPointConfig"
    print("startup StartGame", c.SepFile, c.AssetsPath, c.LuaPath, c.BackupAssetsPath, c.WriteLogLevel, c.LuaCheckingLevel)
end
function TickGame(dt) ticks = ticks + 1 print("startup TickGame", ticks, dt) end
function LateTickGame(dt) end
local polls = 0
return function() polls = polls + 1 print("startup preload", polls) return polls == 3 end
