/*
 * Flags for HTTP request pipeline events, each a distinct bit so they can be combined; All (0x3ff)
 * is the union of all ten event bits.
 */
namespace Calsarex.ezEIP.Web.HttpModules
{
    using System;

    [Flags]
    public enum EventOptions
    {
        AcquireRequestState = 8,
        All = 0x3ff,
        AuthenticateRequest = 2,
        BeginRequest = 1,
        EndRequest = 0x80,
        Error = 0x200,
        None = 0,
        PostAuthenticateRequest = 4,
        PostRequestHandlerExecute = 0x20,
        PreRequestHandlerExecute = 0x10,
        PreSendRequestHeaders = 0x100,
        ReleaseRequestState = 0x40
    }
}
