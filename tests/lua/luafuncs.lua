-- Helpers for LuaFunctionTests: a callback made by keep(key) stores its arguments in got[key].
got = {}
function keep(key) return function(...) got[key] = { n = select('#', ...), ... } end end
function show(key)
  local g = got[key]
  if not g then return nil end
  local r = {}
  for i = 1, g.n do r[i] = type(g[i]) == 'userdata' and 'bytes' or tostring(g[i]) end
  return table.concat(r, '|')
end
-- cases: { message, f, args... } each; the lines of those whose call did not raise message.
function mismatches(cases)
  local r = {}
  for _, c in ipairs(cases) do
    local ok, e = pcall(c[2], unpack(c, 3))
    if ok or e:sub(1, #c[1]) ~= c[1] then r[#r + 1] = c[1] .. ' <> ' .. tostring(e) end
  end
  return table.concat(r, '\n')
end
