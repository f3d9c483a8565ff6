/*
 * Enumerates profiling categories grouped as update, draw and component-update entries, valued by
 * declaration order.
 */
using Microsoft.Xna.Framework;

namespace TopDownRPGLike
{
    public enum ProfileTypes
    {
        //UPDATE
        PROF_UPDATE,
        PROF_STARTUPDATE,

        //DRAW
        PROF_DRAW,
        PROF_STARTDRAW,

        //COMPONENT UPDATE
        PROF_ENEMY_UPDATE,
        PROF_PHYSICS,
    }
}
