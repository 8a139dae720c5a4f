namespace RalroZo.FilesNet
{
    #region Using Directives

    using System;
    using System.Collections;

    #endregion

    /// <summary>
    /// Provides a fixed size buffer for storing exception information.
    /// </summary>
    /// <exclude />
    public class FixedExceptionCache : ICollection, IEnumerable, ICloneable
    {
        /// <summary>
        /// Each used slot holds an object[] of {exception, time, page URL, HTTP method}. Slots
        /// 0..count-1 are in use, oldest first.
        /// </summary>
        private object[] elements;
        private int count;
        private int version;
        /// <summary>
        /// Guards elements, count and version. It is separate from the SyncRoot property, which
        /// returns the cache itself.
        /// </summary>
        private ReadWriteObjectLock syncRoot;

        /// <summary>
        /// Creates a new ExceptionCache with and internal buffer of the specified size.
        /// </summary>
        /// <param name="size">The size of the buffer.</param>
        /// <exception cref="System.OverflowException">The specified size was negative.</exception>
        public FixedExceptionCache(int size)
        {
            count = 0;
            version = 0;
            // A negative size throws here. Push needs size of at least 1: with 0, its shift gets
            // length -1 and Array.Copy throws.
            elements = new object[size];
            syncRoot = new ReadWriteObjectLock();
        }

        /// <summary>
        /// Creates a new ExcecptionCache and copies the specified objects and count into it's
        /// internal buffer.
        /// </summary>
        /// <param name="objects">The internal buffer of elements to copy.</param>
        /// <param name="count">The number of elements to copy.</param>
        private FixedExceptionCache (object [] objects, int count)
        {
            version = 0;
            this.count = count;
            // The clone keeps the source buffer's size, so it evicts at the same point. Entry
            // arrays are copied as references, so both caches share them.
            elements = new object[Math.Max(count,objects.Length)];
            Array.Copy (objects,elements,objects.Length);
            syncRoot = new ReadWriteObjectLock();
        }

        /// <summary>
        /// Returns the current size of the cache.
        /// </summary>
        public int Size
        {
            get
            {
                int size=0;
                syncRoot.ReaderLock();
                try
                {
                    size=elements.Length;
                }
                finally
                {
                    syncRoot.ReaderUnlock();
                }

                return size;
            }
        }

        /// <summary>
        /// Returns the object at the specified index.
        /// </summary>
        /// <param name="index">The index of the object to return.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">Index was out of range.  Must be non-negative and less than the number of objects in the cache.</exception>
        public object this [int index]
        {
            get
            {
                object returnedObject = null;
                bool indexOutOfRange = false;

                syncRoot.ReaderLock();
                try
                {
                    // The check uses count, not the buffer size, so slots past the last entry are
                    // never read through the indexer.
                    if (index < 0 || index >= count)
                    {
                        indexOutOfRange = true;
                    }
                    else
                    {
                        returnedObject = elements[index];
                    }
                }
                finally
                {
                    syncRoot.ReaderUnlock();
                }

                // Thrown only after the reader lock has been released.
                if (indexOutOfRange)
                {
                    throw new ArgumentOutOfRangeException("index", index, "指定的索引超出范围！");
                }

                return returnedObject;
            }
            set
            {
                bool indexOutOfRange = false;

                syncRoot.WriterLock();
                try
                {
                    if (index < 0 || index >= count)
                    {
                        indexOutOfRange = true;
                    }
                    else
                    {
                        elements[index] = value;
                    }
                }
                finally
                {
                    syncRoot.WriterUnlock();
                }

                if (indexOutOfRange)
                {
                    throw new ArgumentOutOfRangeException("index", index, "指定的索引超出范围！");
                }
            }
        }

        /// <summary>
        /// Removes all elements from the cache.
        /// </summary>
        public void Clear()
        {
            syncRoot.WriterLock();
            try
            {
                // Dropping the references lets stored exceptions be garbage collected.
                Array.Clear (elements,0,elements.Length);
                count = 0;
                // version changes on every mutation: Clear, Push and Remove.
                version++;
            }
            finally
            {
                syncRoot.WriterUnlock();
            }
        }

        /// <summary>
        /// Pushes the exception and the current date and time on to the top of the stack.
        /// </summary>
        /// <param name="e">The exception to add to the stack.</param>
        public void Push(Exception e)
        {
            Push(e, System.DateTime.Now);
        }

        /// <summary>
        /// Pushes an exception and the specified date and time on to the top of the stack.
        /// </summary>
        /// <param name="e">The exception to add to the stack.</param>
        /// <param name="dateTime">The time that the object was added to the stack.</param>
        public void Push(Exception e, DateTime dateTime)
        {
            Push(e, dateTime, null, null);
        }

        /// <summary>
        /// Pushes an exception with the specified information on to the top of the stack.
        /// </summary>
        /// <param name="e">The exception.</param>
        /// <param name="pageUrl">触发错误的Web页面地址.</param>
        /// <param name="httpMethod">Http的请求方法 (GET, POST, ...).</param>
        public void Push(Exception e, string pageUrl, string httpMethod)
        {
            Push (e, System.DateTime.Now, pageUrl, httpMethod);
        }

        /// <summary>
        /// Pushes an object and the specified date and time on to the top of the stack.
        /// </summary>
        /// <param name="e">要添加到栈顶的Excepiton对象.</param>
        /// <param name="dateTime">异常发生时间.</param>
        /// <param name="pageUrl">引发错误的页地址.</param>
        /// <param name="httpMethod">Http的请求方法 (GET, POST, ...).</param>
        public void Push(Exception e, DateTime dateTime, string pageUrl, string httpMethod)
        {
            syncRoot.WriterLock();
            try
            {
                // When full, everything moves down one slot, which discards the oldest entry at
                // index 0, and the new entry takes the last slot. For example, size 3 holding
                // A,B,C becomes B,C,D after pushing D.
                if (count == elements.Length)
                {
                    Array.Copy(elements,1,elements,0,count-1);
                }
                else
                {
                    count++;
                }
                elements[count-1] = new Object [] {e, dateTime, pageUrl, httpMethod};
                version++;
            }
            finally
            {
                syncRoot.WriterUnlock();
            }
        }

        /// <summary>
        /// Removes the object at the specified index in the cache.
        /// </summary>
        /// <param name="index">The zero-based index of the object to remove.</param>
        public void Remove(int index)
        {
            syncRoot.WriterLock();
            try
            {
                // Thrown inside the try, so the finally block still releases the writer lock.
                if (index < 0 || index >= count)
                {
                    throw new ArgumentOutOfRangeException("index", index, "指定的索引超出范围！");
                }

                // Removing the last entry needs no shift, only the decrement. For example, with
                // count 5, removing index 1 moves the 3 entries at 2..4 down to 1..3.
                if (index < count-1)
                {
                    Array.Copy(elements,index+1,elements,index,count-index-1);
                }
                count--;
                version++;
            }
            finally
            {
                syncRoot.WriterUnlock();
            }
        }

        /// <summary>
        /// Returns true if the ExceptionCache is synchronized (thread safe).
        /// </summary>
        public bool IsSynchronized
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the number of objects in the cache.
        /// </summary>
        public int Count
        {
            get
            {
                int returnedValue=0;

                syncRoot.ReaderLock();
                try
                {
                    returnedValue=count;
                }
                finally
                {
                    syncRoot.ReaderUnlock();
                }

                return returnedValue;
            }
        }

        /// <summary>
        /// Copies all the objects from the ExceptionCache to an 
        /// Array, starting at a particular Array index.
        /// </summary>
        /// <param name="array">The one-dimensional Array that is the destination of the elements copied from the ExceptionCache. The Array must have zero-based indexing.</param>
        /// <param name="index">The zero-based index in array at which copying begins.</param>
        /// <exception cref="System.ArgumentException">The specified array was multi dimensional.</exception>
        /// <exception cref="System.ArgumentNullException">The specified array was null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">Index is less than zero.</exception>
        /// <exception cref="System.ArgumentException">
        /// <para>
        /// The number of elements from index to the end of the source ExceptionCache is
        /// greater than the available space from arrayIndex to the end of the destination
        /// array.
        /// </para>
        /// </exception>
        /// <exception cref="System.InvalidCastException">The ExceptionCache element type cannot be cast automatically to the element type of the specified array.</exception>
        public void CopyTo(Array array, int index)
        {
            // Only the rank is checked here. A null array, a negative index or too little room are
            // reported by Array.Copy itself.
            if (array != null && array.Rank != 1)
            {
                throw new ArgumentException("该方法不支持多维的目标数组array!");
            }

            syncRoot.ReaderLock();
            try
            {
                // The copied values are object[] entries, so the destination's element type must
                // be able to hold object[].
                Array.Copy(elements,elements.GetLowerBound(0),array,index,count);
            }
            finally
            {
                syncRoot.ReaderUnlock();
            }

        }

        /// <summary>
        /// An object that can be used to synchronize access to the FixedExceptionCache.
        /// </summary>
        public object SyncRoot
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Returns an instance of an enumerator for iterating through the exceptions
        /// that are stored in this cache.
        /// </summary>
        /// <returns>
        /// An enumerator over a copy of the cache's contents.
        /// </returns>
        public IEnumerator GetEnumerator()
        {
            syncRoot.ReaderLock();
            // The snapshot is taken under the reader lock. The enumerator then walks a private
            // copy, so later pushes neither show up nor disturb it.
            object[] objects = new object[count];
            try
            {
                Array.Copy (elements,0,objects,0,count);
            }
            finally
            {
                syncRoot.ReaderUnlock();
            }
            return objects.GetEnumerator();
        }

        /// <summary>
        /// Returns a copy of the ExceptionCache object.
        /// </summary>
        /// <returns>A copy of the ExceptionCache object.</returns>
        public object Clone()
        {
            syncRoot.ReaderLock();
            try
            {
                // The copy runs while the reader lock is held, so no writer can change elements or
                // count during it.
                return new FixedExceptionCache (elements, count);
            }
            finally
            {
                syncRoot.ReaderUnlock();
            }
        }
    }
}
