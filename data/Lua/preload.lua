-- Loads the game's modules one a frame; EntryPoint calls the returned function until it is true.
local modules = { "game" }
local next_module = 1

return function()
    if next_module <= #modules then
        require(modules[next_module])
        next_module = next_module + 1
    end
    return next_module > #modules
end
