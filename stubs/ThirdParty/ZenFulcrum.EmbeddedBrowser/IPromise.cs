// Stand-in for ZenFulcrum Embedded Browser's IPromise: the answer of a script run in the page, delivered later.
using System;

namespace ZenFulcrum.EmbeddedBrowser
{
    public interface IPromise<T>
    {
        IPromise<T> Then(Action<T> onResolved);

        void Done();
    }
}
