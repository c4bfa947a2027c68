/*
 * Creates ILocalGameplay instances from a generic type or a runtime Type through Activator, then
 * hands each new instance to an optional initializer before returning it.
 */
using System;

namespace Chiji.Gameplay
{
    public static class CtiLocalGameplayFactory
    {
        public delegate void initializer(ILocalGameplay ins);

        /// <summary>
        /// Creates the  local gameplay.
        /// </summary>
        public static ILocalGameplay Create<T>(initializer cb = null) where T : ILocalGameplay
        {
            Type tt =typeof(T);
            return Create(tt, cb);
        }
        /// <summary>
        /// Support Generator Local Gameplay Explicit.
        /// </summary>
        public static ILocalGameplay Create(Type classT, initializer cb = null)
        {
            // The type needs a public parameterless constructor, and a type that does not
            // implement ILocalGameplay fails the cast.
            ILocalGameplay ins = (ILocalGameplay)Activator.CreateInstance(classT);
            if (null != cb)
                cb(ins);
            return ins;
        }
    }
}
