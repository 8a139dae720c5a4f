/*
 * Implements a reader/writer lock on top of Monitor using one state counter. Many readers may hold
 * it together, a writer holds it alone, and every release wakes all waiters so they can recheck
 * the state. Acquire and release calls must be paired by the caller.
 */
namespace RalroZo.FilesNet
{
    #region Using Directives

    using System.Threading;

    #endregion

    /// <summary>
    /// Reader/Writer lock construct that allows synchronized access to an object.
    /// </summary>
    /// <exclude />
    public class ReadWriteObjectLock
    {
        // -1 is writer
        // 0 is free for the taking
        // >0 is readers
        int object_state = 0;

        internal ReadWriteObjectLock()
        {
        }

        internal virtual void ReaderLock ()
        {
            lock (this)
            {
                // Readers wait only while a writer holds the lock (state -1).
                while (object_state == -1)
                {
                    try
                    {
                        // Interrupts are swallowed and the loop keeps waiting, so an interrupted
                        // thread cannot acquire the lock early.
                        Monitor.Wait (this);
                    }
                    catch (ThreadInterruptedException)
                    {
                    }
                }
                object_state++;
            }
        }

        internal virtual void WriterLock ()
        {
            lock (this)
            {
                // A writer waits until there are no readers and no writer. For example, state 2
                // means two readers must release first.
                while (object_state != 0)
                {
                    try
                    {
                        Monitor.Wait (this);
                    }
                    catch (ThreadInterruptedException)
                    {
                    }
                }
                object_state = -1;
            }
        }

        internal virtual void ReaderUnlock ()
        {
            lock (this)
            {
                // The last reader's release brings the state back to 0, which lets a waiting
                // writer proceed.
                object_state--;
                // Readers and writers wait on the same monitor, so PulseAll is needed; Pulse might
                // wake only a thread that must keep waiting.
                Monitor.PulseAll (this);
            }
        }

        internal virtual void WriterUnlock ()
        {
            lock (this)
            {
                object_state = 0;
                Monitor.PulseAll (this);
            }
        }
    }
}
