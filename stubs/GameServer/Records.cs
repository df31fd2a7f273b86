// Part of the stand-in for the game server: builds the game's native records as the loader reads
// them. The game is a 32-bit process, so string fields are 4-byte pointers and every record and
// string lies below 2 GiB.
using System;
using System.Runtime.InteropServices;
using System.Text;
using dice;

namespace GameServer
{
    public unsafe static class Records
    {
        // ServerPlayer offsets
        private const int ClanTag = 3100;
        private const int ConnectionID = 3116;
        private const int Name = 3120;
        private const int CurrentWeapon = 3192;
        private const int SkillString = 3220;
        private const int AuthKey = 3268;

        // ServerDamageInfo offset of the damage amount
        private const int Damage = 56;

        private const int PROT_READ_WRITE = 3;
        private const int MAP_PRIVATE_ANONYMOUS = 0x22;

        [DllImport("libc")]
        private static extern nint mmap(nint addr, nuint length, int prot, int flags, int fd, nint offset);

        // Where the next block is asked for; the kernel takes the hint while that range is free.
        private static nint s_Next = 0x10000000;

        /// <summary>
        /// A zeroed block below 2 GiB.
        /// </summary>
        private static byte* Allocate(int size)
        {
            nint block = mmap(s_Next, (nuint)size, PROT_READ_WRITE, MAP_PRIVATE_ANONYMOUS, -1, 0);
            if (block == -1 || block + size > int.MaxValue)
                throw new InvalidOperationException("No memory below 2 GiB for the game's 32-bit records.");

            s_Next = block + ((size + 0xFFFF) & ~0xFFFF);
            return (byte*)block;
        }

        public static sbyte* String(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            byte* str = Allocate(bytes.Length + 1);
            Marshal.Copy(bytes, 0, (nint)str, bytes.Length);
            return (sbyte*)str;
        }

        public static ServerPlayer* Player(byte connectionID, string name, string clanTag, string currentWeapon, string skillString, string authKey)
        {
            byte* player = Allocate(sizeof(ServerPlayer));
            player[ConnectionID] = connectionID;
            *(int*)(player + Name) = (int)String(name);
            *(int*)(player + ClanTag) = (int)String(clanTag);
            *(int*)(player + CurrentWeapon) = (int)String(currentWeapon);
            *(int*)(player + SkillString) = (int)String(skillString);
            *(int*)(player + AuthKey) = (int)String(authKey);
            return (ServerPlayer*)player;
        }

        public static ServerDamageInfo* DamageInfo(float damage)
        {
            byte* info = Allocate(sizeof(ServerDamageInfo));
            *(float*)(info + Damage) = damage;
            return (ServerDamageInfo*)info;
        }

        public static float DamageOf(ServerDamageInfo* info)
        {
            return *(float*)((byte*)info + Damage);
        }
    }
}
