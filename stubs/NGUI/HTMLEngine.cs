// Stand-in for HTMLEngine, the HTML text library behind NGUI's HTML add-on: the engine's global
// settings (logger, device, link colours and callback name, resource loader), its colour type and
// the NGUI device. It holds state and does only what the callers need. Not the library.
using System;
using System.Globalization;

namespace HTMLEngine
{
    public enum HtLogLevel { Debug, Info, Warning, Error }

    public abstract class HtLogger
    {
        public abstract void Log(HtLogLevel level, string message);
    }

    /// <summary>Where the engine draws; the NGUI one is in HTMLEngine.NGUI.</summary>
    public abstract class HtDevice
    {
    }

    public struct HtColor
    {
        public byte R, G, B, A;

        public HtColor(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        /// <summary>Reads "#RRGGBB" or "#RRGGBBAA" (the '#' is optional); anything else is opaque white.</summary>
        public static HtColor Parse(string text)
        {
            string s = (text ?? string.Empty).Trim().TrimStart('#');
            uint v;
            if ((s.Length == 6 || s.Length == 8) && uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v))
            {
                if (s.Length == 6)
                {
                    v = (v << 8) | 0xFF;
                }
                return new HtColor((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            }
            return new HtColor(255, 255, 255, 255);
        }

        public override string ToString() { return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", R, G, B, A); }
    }

    public static class HtEngine
    {
        static HtLogger s_logger;
        static HtDevice s_device;

        public static HtColor LinkHoverColor = new HtColor(255, 255, 255, 255);
        public static float LinkPressedFactor = 1f;
        public static string LinkFunctionName = string.Empty;
        /// <summary>Loads a resource (an image for an img tag) by name.</summary>
        public static Func<string, UnityEngine.Object> m_loadRes;

        public static void RegisterLogger(HtLogger logger) { s_logger = logger; }
        public static void RegisterDevice(HtDevice device) { s_device = device; }

        /// <summary>Sends the message to the registered logger, if any.</summary>
        internal static void Log(HtLogLevel level, string message)
        {
            if (s_logger != null)
            {
                s_logger.Log(level, message);
            }
        }
    }
}

namespace HTMLEngine.NGUI
{
    /// <summary>The device for NGUI widgets; it has no state of its own.</summary>
    public class NGUIDevice : HtDevice
    {
    }
}
