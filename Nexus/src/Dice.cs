using System.Runtime.InteropServices;

namespace dice {
    /// <summary>
    /// The game's player record. Opaque: the loader reads its fields at fixed byte offsets, the
    /// last of them a 4-byte pointer at 3268.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 3272)]
    public struct ServerPlayer {
    }

    /// <summary>
    /// The game's damage record. Opaque: the loader reads its fields at fixed byte offsets, the
    /// last of them a flag byte at 83.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 84)]
    public struct ServerDamageInfo {
    }

    public enum TextChatGroup {
        TextChatGroup_Count = 4,
        TextChatGroup_Enemy = 3,
        TextChatGroup_All = 2,
        TextChatGroup_Squad = 1,
        TextChatGroup_Team = 0,
    }
}
