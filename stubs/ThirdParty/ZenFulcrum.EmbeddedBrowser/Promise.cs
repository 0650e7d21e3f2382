// Stand-in for ZenFulcrum Embedded Browser's Promise: resolved or rejected once; callbacks added before or after run in order.
using System;
using System.Collections.Generic;

namespace ZenFulcrum.EmbeddedBrowser
{
    public class Promise<T> : IPromise<T>
    {
        readonly List<Action<T>> resolvedHandlers = new List<Action<T>>();
        bool settled;
        bool resolved;
        T value;
        Exception error;
        bool done;

        public IPromise<T> Then(Action<T> onResolved)
        {
            if (!settled)
                resolvedHandlers.Add(onResolved);
            else if (resolved)
                onResolved(value);
            return this;
        }

        // Settles the promise with the page's answer: the callbacks added so far run now, later ones at once.
        public void Resolve(T value)
        {
            if (settled)
                return;
            settled = resolved = true;
            this.value = value;
            foreach (var handler in resolvedHandlers)
                handler(value);
            resolvedHandlers.Clear();
        }

        // Ends the chain: an error that nobody handled is thrown from here on.
        public void Done()
        {
            done = true;
            if (settled && !resolved)
                throw error;
        }
    }
}
