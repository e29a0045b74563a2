// Stand-in for the part of .NET Framework's COM runtime that Mono lacks: the registry entry that
// lets `new ShMemAccess()` create the component, and the joining of a [ComImport] class's events
// to the event provider that its [ComEventInterface] names.
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using vnaACCLShmem;

namespace ShMemStub
{
    /// <summary>
    /// Does under Mono what the COM registry and .NET Framework's event joining do on Windows.
    /// </summary>
    public static class ComRuntime
    {
        /// <summary>
        /// Registers the stand-in component, so that <c>new ShMemAccess()</c> creates it.
        /// </summary>
        public static void Register()
        {
            Hashtable table = (Hashtable)typeof(ExtensibleClassFactory).GetField("hashtable", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            lock (table)
            {
                table[typeof(ShMemAccessClass)] = new ObjectCreationDelegate(aggregator => Marshal.GetIUnknownForObject(new ShMemComponent()));
            }
        }

        /// <summary>
        /// Creates the event provider over the object, as .NET Framework does when a caller adds
        /// a handler to its events, and returns it.
        /// </summary>
        public static _IShMemAccessEvents_Event Events(ShMemAccess shm)
        {
            ComEventInterfaceAttribute attribute = (ComEventInterfaceAttribute)Attribute.GetCustomAttribute(typeof(_IShMemAccessEvents_Event), typeof(ComEventInterfaceAttribute));
            return (_IShMemAccessEvents_Event)Activator.CreateInstance(attribute.EventProvider, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { shm }, null);
        }
    }
}
