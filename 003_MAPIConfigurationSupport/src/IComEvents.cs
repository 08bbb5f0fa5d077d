/*
 * Event sink that COM clients implement to receive OnMessage log messages from
 * CMAPIConfigurationDiscover.
 */
using System;
using System.Runtime.InteropServices;

namespace MAPIConfigurationSupport
{
    [ComVisible(true)]
    [Guid("79A25CD1-8E90-48DE-BE88-84F8F4D7FB29")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IComEvents
    {
        void OnMessage(string strMsg, bool bIsError);
    }
}
