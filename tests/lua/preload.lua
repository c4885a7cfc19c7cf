-- The test game: the globals EntryPoint calls, recording what they get in `seen`.
seen = {}
calls = {}
function record(name, ...) calls[#calls + 1] = { name, ... } end
require "session"

function SetUserName(user, password, ip, port) seen.user = { user, password, ip, port } end
function SetCreateConsole(create) seen.console = create end
function GetGameDataSendFilter() return { 200, 201 } end
function GetDontReleaseResPath() return { "Configs/malldata.xml" } end
function StartGame() seen.config = require "EntryPointConfig"; print("test game started") end
ticks = 0
function TickGame(dt) ticks = ticks + 1 end
function LateTickGame(dt) end
function OnApplicationPause(p) record("OnApplicationPause", p) end
function OnReturnFunction(down) record("OnReturnFunction", down) end
function OnMainCameraEndOp(m, y, p) record("OnMainCameraEndOp", m, y, p) end
function OnCGLuaEvent(e) record("OnCGLuaEvent", e) end

return function() return true end
