// The server replacement refuses a call (no user signed in, a malformed request): the answer is its Result.
using System;
using Microsoft.AspNetCore.Http;

namespace Telromex.Server
{
    public sealed class CallRefused : Exception
    {
        public CallRefused(IResult result) { Result = result; }

        public IResult Result { get; }
    }
}
