/*
 * Command type 116 for moves made during a skill, with the same field layout as player_move.
 * marshal writes position, timestamp, flags, move_dir, use_time, speed and move_stamp in order,
 * and appends face_dir only when flags include GP_MOVE_HAS_FACE_DIR.
 */
using System.IO;
using UnityEngine;

namespace LANRAREL
{
	/// <summary>
	/// 玩家技能移动
	/// </summary>
    public class player_skill_move : Command
    {
        public Vector3 pos;
        public int timestamp; /// 发送此协议时的时间戳
        public ushort flags; /// 移动状态标记
        public ushort move_dir; /// 移动方向(低8位是水平方向，高8位是垂直方向，以向上的y轴为0度，顺时针均匀分布水平方位和垂直方位)
        public ushort use_time; /// 本次移动所用时间
        public ushort speed; /// 本次移动所用速度
        public byte move_stamp; /// 用于判断服务器是否收到过此协议
		public ushort face_dir; /// 水平面朝向	

        public player_skill_move()
            : base(COMMAND_TYPE)
        {
        }
        
        // Marshal
        public override void marshal(BinaryWriter bw)
        {
            bw.Write(pos.x);
            bw.Write(pos.y);
            bw.Write(pos.z);
            bw.Write(timestamp);
            bw.Write(flags);
            bw.Write(move_dir);
            bw.Write(use_time);
            bw.Write(speed);
            bw.Write(move_stamp);
            if ((flags & (ushort)GP_MOVE_FLAG.GP_MOVE_HAS_FACE_DIR) != 0)
                bw.Write(face_dir);
        }

        /// <summary>
        /// Passed to the base constructor; differs from player_move's type 1.
        /// </summary>
        public new const int COMMAND_TYPE = 116;
    }
}
