/*
 * Connects managed event handlers to the COM object's outgoing _IShMemAccessEvents interface
 * through its connection point. Each add_ call creates a new _IShMemAccessEvents_SinkHelper
 * holding just that handler, registers it with Advise and keeps it in one list shared by all five
 * events. Each remove_ call finds the first sink holding an equal delegate, unregisters it by its
 * cookie and drops it. The connection point is looked up on the first add and released when the
 * last sink of any kind is removed, after which the next add looks it up again.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace vnaACCLShmem
{
    internal sealed partial class _IShMemAccessEvents_EventProvider : _IShMemAccessEvents_Event, IDisposable
    {
        
        /// <summary>
        /// Kept for the provider's whole life and reused by every Init, since the connection point
        /// itself may be released and looked up again.
        /// </summary>
        private IConnectionPointContainer m_ConnectionPointContainer;
        
        /// <summary>
        /// Sinks for all five events share this one list, so its count decides when the connection
        /// point is released. It is null before the first add and after the last remove.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        
        /// <summary>
        /// Null here is the signal that Init must run before the next Advise.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Looks up the connection point for the event interface by the IID declared on
        /// _IShMemAccessEvents and starts an empty sink list.
        /// </summary>
        private void Init()
        {
            Guid iid = typeof(_IShMemAccessEvents).GUID;
            // The ComTypes declaration of FindConnectionPoint reports failure as an exception. If
            // the object has no such connection point, the add_ call that triggered Init throws
            // and m_ConnectionPoint stays null for the next attempt.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref iid, out this.m_ConnectionPoint);
            // Init runs only while m_ConnectionPoint is null, and the remove_ methods clear it
            // together with this list, so replacing the list drops no registered sink.
            this.m_aEventSinkHelpers = new ArrayList();
        }

        public void add_OnEvent(_IShMemAccessEvents_OnEventEventHandler handler)
        {
            // Locking on the provider serializes every add_ and remove_ for all five events, since
            // they share the list and the connection point.
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _IShMemAccessEvents_SinkHelper sinkHelper = new _IShMemAccessEvents_SinkHelper();
                // Advise hands the sink to the object and writes the cookie straight into the
                // sink's field. If it throws, the sink is never added and the finally block still
                // releases the lock.
                this.m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
                // The delegate is stored only after Advise returns. A callback arriving in between
                // reaches the sink with a null field and is ignored by its null check.
                sinkHelper.m_OnEventDelegate = handler;
                // Each add creates its own sink, so adding the same handler twice registers two
                // sinks and the object calls it twice per event.
                this.m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void remove_OnEvent(_IShMemAccessEvents_OnEventEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                // A null list means no handler is registered, either never added or the last one
                // already removed, so the call does nothing.
                if (this.m_aEventSinkHelpers != null)
                {
                    // count is read once, before any removal, and bounds the scan. It covers sinks
                    // of all five events, not just OnEvent ones.
                    int count = this.m_aEventSinkHelpers.Count;
                    int i = 0;
                    if (0 >= count)
                    {
                        return;
                    }
                    while (i < count)
                    {
                        _IShMemAccessEvents_SinkHelper sinkHelper = (_IShMemAccessEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                        // Delegate Equals compares target and method, so a separately built
                        // delegate for the same method and instance matches. Only the first
                        // matching sink is removed, so a handler added twice needs two removes.
                        if (sinkHelper.m_OnEventDelegate != null && sinkHelper.m_OnEventDelegate.Equals(handler))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(i);
                            this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            // count is the size before RemoveAt, so this branch runs when the
                            // removed sink was the only one left. Example: one OnEvent and one
                            // OnError handler give count 2 here, so the connection point stays;
                            // removing the other later sees count 1 and releases it.
                            if (count <= 1)
                            {
                                // Releasing the connection point and nulling both fields makes the
                                // next add_ of any event call Init again.
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                        else
                        {
                            // If nothing matches, i reaches count and the call ends without
                            // change.
                            i++;
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same pattern as add_OnEvent. Only the delegate field set on the new sink differs, so
        /// this sink forwards OnError callbacks alone.
        /// </summary>
        public void add_OnError(_IShMemAccessEvents_OnErrorEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _IShMemAccessEvents_SinkHelper sinkHelper = new _IShMemAccessEvents_SinkHelper();
                this.m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
                sinkHelper.m_OnErrorDelegate = handler;
                this.m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Scans m_OnErrorDelegate only, but count and the release rule still span sinks of every
        /// event.
        /// </summary>
        public void remove_OnError(_IShMemAccessEvents_OnErrorEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int i = 0;
                    if (0 >= count)
                    {
                        return;
                    }
                    while (i < count)
                    {
                        _IShMemAccessEvents_SinkHelper sinkHelper = (_IShMemAccessEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                        if (sinkHelper.m_OnErrorDelegate != null && sinkHelper.m_OnErrorDelegate.Equals(handler))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(i);
                            this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count <= 1)
                            {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                        else
                        {
                            i++;
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same pattern again, filling m_OnStateChangeDelegate.
        /// </summary>
        public void add_OnStateChange(_IShMemAccessEvents_OnStateChangeEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _IShMemAccessEvents_SinkHelper sinkHelper = new _IShMemAccessEvents_SinkHelper();
                this.m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
                sinkHelper.m_OnStateChangeDelegate = handler;
                this.m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Removal rule as in remove_OnEvent, keyed on m_OnStateChangeDelegate.
        /// </summary>
        public void remove_OnStateChange(_IShMemAccessEvents_OnStateChangeEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int i = 0;
                    if (0 >= count)
                    {
                        return;
                    }
                    while (i < count)
                    {
                        _IShMemAccessEvents_SinkHelper sinkHelper = (_IShMemAccessEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                        if (sinkHelper.m_OnStateChangeDelegate != null && sinkHelper.m_OnStateChangeDelegate.Equals(handler))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(i);
                            this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count <= 1)
                            {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                        else
                        {
                            i++;
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Adds a sink that forwards only text-message callbacks to the handler.
        /// </summary>
        public void add_OnTextMessage(_IShMemAccessEvents_OnTextMessageEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _IShMemAccessEvents_SinkHelper sinkHelper = new _IShMemAccessEvents_SinkHelper();
                this.m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
                sinkHelper.m_OnTextMessageDelegate = handler;
                this.m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Removal is keyed on m_OnTextMessageDelegate; the connection point is dropped only when
        /// this was the last sink of any kind.
        /// </summary>
        public void remove_OnTextMessage(_IShMemAccessEvents_OnTextMessageEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int i = 0;
                    if (0 >= count)
                    {
                        return;
                    }
                    while (i < count)
                    {
                        _IShMemAccessEvents_SinkHelper sinkHelper = (_IShMemAccessEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                        if (sinkHelper.m_OnTextMessageDelegate != null && sinkHelper.m_OnTextMessageDelegate.Equals(handler))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(i);
                            this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count <= 1)
                            {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                        else
                        {
                            i++;
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Adds a sink that forwards only binary-message callbacks, passing the converted payload
        /// on unchanged.
        /// </summary>
        public void add_OnBinaryMessage(_IShMemAccessEvents_OnBinaryMessageEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _IShMemAccessEvents_SinkHelper sinkHelper = new _IShMemAccessEvents_SinkHelper();
                this.m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
                sinkHelper.m_OnBinaryMessageDelegate = handler;
                this.m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Removal is keyed on m_OnBinaryMessageDelegate, with the same first-match and last-sink
        /// rules.
        /// </summary>
        public void remove_OnBinaryMessage(_IShMemAccessEvents_OnBinaryMessageEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int i = 0;
                    if (0 >= count)
                    {
                        return;
                    }
                    while (i < count)
                    {
                        _IShMemAccessEvents_SinkHelper sinkHelper = (_IShMemAccessEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                        if (sinkHelper.m_OnBinaryMessageDelegate != null && sinkHelper.m_OnBinaryMessageDelegate.Equals(handler))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(i);
                            this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count <= 1)
                            {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                        else
                        {
                            i++;
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public _IShMemAccessEvents_EventProvider(object pConnectionPointContainer)
        {
            // The cast queries the object for IConnectionPointContainer and throws
            // InvalidCastException if it lacks it. No connection point is looked up until the
            // first add_.
            this.m_ConnectionPointContainer = (IConnectionPointContainer)pConnectionPointContainer;
        }

        public void Dispose()
        {
            // Runs the class's Finalize cleanup directly, then tells the runtime not to run the
            // finalizer again for this instance.
            Finalize();
            GC.SuppressFinalize(this);
        }
    }
}
