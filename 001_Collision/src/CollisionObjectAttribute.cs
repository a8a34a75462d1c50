/*
 * Holds a collision object's filter values: a 16-bit type group and mask, a team and team mask, a
 * 32-bit group number and two native pointers. Every constructor assigns all fields, as a struct
 * constructor must.
 */
using System;

namespace Collision
{
    public struct CollisionObjectAttribute
    {
        public ushort TypeGroup;
        public ushort TypeMask;
        public Team Team;
        public Team TeamMask;
        public uint Group;
        public IntPtr Exception;
        public IntPtr ExceptionSelf;


        public CollisionObjectAttribute(ushort typeMask)
        {
            // All 16 bits are set here, whereas default(CollisionObjectAttribute) leaves TypeGroup
            // at 0.
            TypeGroup = 0xFFFF;
            TypeMask = typeMask;
            Team = Team.TeamAll;
            TeamMask = Team.TeamAll;
            Group = 0;
            Exception = IntPtr.Zero;
            ExceptionSelf = IntPtr.Zero;
        }

        public CollisionObjectAttribute(ushort typeGroup, ushort typeMask, Team myTeam, Team teamMask, uint group)
        {
            TypeGroup = typeGroup;
            TypeMask = typeMask;
            Team = myTeam;
            TeamMask = teamMask;
            Group = group;
            Exception = IntPtr.Zero;
            ExceptionSelf = IntPtr.Zero;
        }

        public CollisionObjectAttribute(ushort typeGroup, ushort typeMask, Team myTeam, Team teamMask, uint group, IntPtr exception)
        {
            TypeGroup = typeGroup;
            TypeMask = typeMask;
            Team = myTeam;
            TeamMask = teamMask;
            Group = group;
            Exception = exception;
            // No constructor sets ExceptionSelf to anything but IntPtr.Zero.
            ExceptionSelf = IntPtr.Zero;
        }
    }
}
