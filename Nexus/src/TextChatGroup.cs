/*
 * Chat channels numbered 0 to 3, with TextChatGroup_Count holding 4.
 */
namespace Nexus {
    public enum TextChatGroup {
        TextChatGroup_Count = 4,
        TextChatGroup_Enemy = 3,
        TextChatGroup_All = 2,
        TextChatGroup_Squad = 1,
        TextChatGroup_Team = 0,
    }
}
