using System;

namespace LANRAREL
{
    /// <summary>
    /// Movement state bits sent in the flags field of player_move and player_skill_move.
    /// </summary>
    [Flags]
    public enum GP_MOVE_FLAG : ushort
    {
        GP_MOVE_NONE = 0,
        GP_MOVE_WALK = 0x0001,
        GP_MOVE_FLY = 0x0002,
        GP_MOVE_FREEFALL = 0x0004,
        GP_MOVE_STOP = 0x0008,
        GP_MOVE_HAS_FACE_DIR = 0x0010,  // face_dir follows the fixed fields on the wire
    }
}
