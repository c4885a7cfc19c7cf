// Stand-ins for SDK namespaces the client imports: ObveTec's MD5 (handed on to
// System.Security.Cryptography), and Cinemachine, DragonU3DSDK, com.wyrmtale, UnityLua and
// UnityEngine.UI, which the files import without calling anything in them.
namespace ObveTec.Crypto
{
    public static class MD5
    {
        public static System.Security.Cryptography.MD5 Create() { return System.Security.Cryptography.MD5.Create(); }
    }
}

namespace Cinemachine { internal static class Imported { } }
namespace Cinemachine.PostFX { internal static class Imported { } }
namespace DragonU3DSDK { internal static class Imported { } }
namespace com.wyrmtale { internal static class Imported { } }
namespace UnityLua { internal static class Imported { } }
namespace UnityEngine.UI { internal static class Imported { } }
