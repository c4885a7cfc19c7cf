using System;
using LuaInterface;
using UnityEngine;
using Xunit;

public class BridgeTests
{
    [Fact]
    public void Probe()
    {
        Game.Ensure();
        GameObject go = new GameObject("rtt");
        RTT rtt = go.AddComponent<RTT>();
        rtt.pic = new RenderTexture(4, 4, 0);
        Game.SetGlobal("rtt", rtt, "RTT");
        Assert.Equal("RenderTexture", Game.Lua("return rtt:get_pic() ~= nil and 'RenderTexture'"));
        Assert.Equal("false", Game.Lua("return rtt:get_isnil()"));
        Assert.Equal("false|true", Game.Lua("local ok, e = pcall(function() return rtt.get_pic(nil) end) return ok, e:find('nullobj call') ~= nil"));
        Assert.Equal("true", Game.Lua("RenderSettings.fog = true return RenderSettings.fog"));
        Assert.True(RenderSettings.fog);
    }
}
