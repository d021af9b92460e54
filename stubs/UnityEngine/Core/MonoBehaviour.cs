// Stand-in for UnityEngine.MonoBehaviour (game scripts: engine messages found by name, coroutines).
using System;
using System.Collections;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        internal readonly Messages msgs;
        internal bool started, startQueued;

        public MonoBehaviour() { msgs = Messages.For(GetType()); }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (go == null || !go.hierActive)
            {
                // The message goes to standard error here; Unity logs it as an error in its own
                // console log.
                Console.Error.WriteLine("Coroutine couldn't be started because the game object '" + go?.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            Engine.coroutines.Add(c);
            c.Step();
            return c;
        }
    }
}
