// Stand-in for MonoMod.RuntimeDetour: a Hook reroutes the stand-in methods that ask for it.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MonoMod.RuntimeDetour
{
    /// <summary>
    /// Sends every call of the hooked method through the hook method, which gets the original as
    /// its first argument, until disposed. Real detours patch any method; here only the stand-in
    /// methods that route their calls through Invoke can be hooked.
    /// </summary>
    public class Hook : IDisposable
    {
        private static readonly Dictionary<MethodBase, Hook> active = new Dictionary<MethodBase, Hook>();

        private readonly MethodBase from;
        private readonly MethodInfo to;

        public bool IsApplied { get; private set; }

        public Hook(MethodBase from, MethodInfo to)
        {
            this.from = from ?? throw new ArgumentNullException(nameof(from));
            this.to = to ?? throw new ArgumentNullException(nameof(to));
            active[from] = this;
            IsApplied = true;
        }

        public void Dispose()
        {
            if (IsApplied && active.TryGetValue(from, out Hook current) && current == this)
            {
                active.Remove(from);
            }
            IsApplied = false;
        }

        /// <summary>
        /// Runs a hookable instance method: through its hook when one is applied, else the original.
        /// </summary>
        internal static TResult Invoke<TSelf, TResult>(MethodBase method, Func<TSelf, TResult> orig, TSelf self)
        {
            if (!active.TryGetValue(method, out Hook hook))
            {
                return orig(self);
            }
            try
            {
                return (TResult)hook.to.Invoke(null, new object[] { orig, self });
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
        }
    }
}
