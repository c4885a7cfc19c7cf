using System.IO;

namespace LANRAREL
{
    /// <summary>
    /// Base of every client-to-server command. The type goes on the wire in front of the bytes
    /// written by marshal().
    /// </summary>
    public abstract class Command
    {
        /// <summary>
        /// Placeholder; each concrete command hides it with its own value.
        /// </summary>
        public const int COMMAND_TYPE = 0;

        public readonly int type;

        protected Command(int type)
        {
            this.type = type;
        }

        /// <summary>
        /// Writes the command body (without the type) in wire order.
        /// </summary>
        public abstract void marshal(BinaryWriter bw);
    }
}
