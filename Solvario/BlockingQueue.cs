/*
 * Thread-safe FIFO queue whose consumers block until an item arrives: items sit in a growable
 * circular array tracked by head, tail and size, and a semaphore counts the items that a waiter
 * may still claim. Every consumer first takes one semaphore count outside the lock, then takes the
 * matching item under a lock on the same semaphore object; the draining variants take further
 * counts with zero timeout so the count never exceeds the items left. Disposal nulls the array and
 * releases one count, which wakes blocked consumers one after another so each throws
 * ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace Solvario
{

    /// <summary>
    /// Non-generic form holding object items.
    /// </summary>
    public class BlockingQueue : BlockingQueue<object>
    {
        public BlockingQueue() : base()
        {
        }
    }

    public class BlockingQueue<T> : Disposable, IClearable
    {
        /// <summary>
        /// Disposes itself when the Windows Forms application exits, which wakes any consumer still
        /// blocked in Pop.
        /// </summary>
        public class AutoDispose : BlockingQueue<T>
        {
            public AutoDispose() : base()
            {
                Application.ApplicationExit += exit;
            }

            void exit(object sender, EventArgs e) => Dispose();

            /// <summary>
            /// Unhooks the exit handler so the static ApplicationExit event no longer references
            /// this queue.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                Application.ApplicationExit -= exit;
                base.Dispose(disposing);
            }
        }

        protected T[] array;
        /// <summary>
        /// head is the next item to pop, tail the next free slot, size the stored count; head
        /// equals tail both when empty and when full, so size tells the two apart.
        /// </summary>
        protected int head, tail, size;
        protected readonly Semaphore qsem = new Semaphore(0, int.MaxValue);

        public BlockingQueue() : base()
        {
            array = TYPE<T>.EmptyArray;
        }

        public int Count => size;

        /// <summary>
        /// Moves the items into a new array in order, starting at index 0. Example: capacity 4,
        /// full, with head 2 gives head == tail, so a[2..3] go to b[0..1] and a[0..1] to b[2..3].
        /// </summary>
        protected void setCapacity(int capacity)
        {
            var a = array;
            var b = new T[capacity];
            if (size > 0)
            {
                if (head < tail)
                    Array.Copy(a, head, b, 0, size);
                else
                {
                    Array.Copy(a, head, b, 0, a.Length - head);
                    Array.Copy(a, 0, b, a.Length - head, tail);
                }
            }
            array = b;
            head = 0;
            // When the new array is exactly full, the next free slot wraps to 0.
            tail = size == capacity ? 0 : size;
        }

        public virtual void Push(T item)
        {
            lock (qsem)
            {
                // After disposal the item is dropped without error.
                if (array == null)
                    return;

                // Grows by doubling, with at least 4 more slots: 0 becomes 4, 4 becomes 8.
                if (size == array.Length)
                    setCapacity(Math.Max(array.Length << 1, array.Length + 4));
                array[tail++] = item;
                if (tail == array.Length)
                    tail = 0;
                size++;
                // Released after the item is stored, so each count a waiter takes has an item
                // behind it.
                qsem.Release();
            }
        }

        /// <summary>
        /// A timeout of -1 waits without limit.
        /// </summary>
        public T Pop() => Pop(-1);

        public virtual T Pop(int ms)
        {
            // On timeout returns default, which cannot be told apart from a stored default value.
            if (!qsem.WaitOne(ms, false))
                return default;

            lock (qsem)
            {
                if (array != null)
                {
                    var r = array[head];
                    // Clears the slot so the queue no longer references the popped item.
                    array[head++] = default;
                    if (head == array.Length)
                        head = 0;
                    size--;
                    return r;
                }
            }

            // Reached only after Dispose released the semaphore and set array to null; the waiter
            // passes the count on to the next waiter and reports disposal.
            qsem.Release();
            throw new ObjectDisposedException(nameof(BlockingQueue));
        }

        public T[] PopAll() => PopAll(-1);

        /// <summary>
        /// Returns an empty array on timeout; otherwise the first count guarantees at least one
        /// item, and the loop takes every further item whose count is still free.
        /// </summary>
        public virtual T[] PopAll(int ms)
        {
            if (!qsem.WaitOne(ms, false))
                return TYPE<T>.EmptyArray;

            lock (qsem)
            {
                if (array != null)
                {
                    if (size == 1)
                    {
                        var r = array[head];
                        array[head++] = default;
                        if (head == array.Length)
                            head = 0;
                        size--;
                        return new T[1] { r };
                    }
                    else
                    {
                        var list = new List<T>(size);
                        do
                        {
                            list.Add(array[head++]);
                            if (head == array.Length)
                                head = 0;
                            if ((--size) == 0)
                                break;
                            // A count already taken by a waiter outside the lock leaves its item
                            // in place for that waiter.
                            if (!qsem.WaitOne(0, false))
                                break;
                        } while (true);
                        return list.ToArray();
                    }
                }
            }

            qsem.Release();
            throw new ObjectDisposedException(nameof(BlockingQueue));
        }

        public virtual void Clear()
        {
            // Returns at once when empty; otherwise it takes one count per removed item so the
            // semaphore keeps matching the items left for waiters.
            if (!qsem.WaitOne(0, false))
                return;

            lock (qsem)
            {
                if (array != null)
                {
                    if (size == 1)
                    {
                        size = 0;
                    }
                    else do
                        {
                            if (++head == array.Length)
                                head = 0;
                            if ((--size) == 0)
                                break;
                            if (!qsem.WaitOne(0, false))
                                break;
                        } while (true);
                    if (size == 0)
                        head = tail = 0;
                }
            }
        }

        public void Pop(ICollection<T> to) => Pop(-1, to, to);

        public void Pop(ICollection<T> to, object sync) => Pop(-1, to, sync);

        public void Pop(int ms, ICollection<T> to) => Pop(ms, to, to);

        /// <summary>
        /// Moves items straight into the given collection, locking sync around the adds when it is
        /// not null; the shorter overloads pass the collection itself as sync. Items arrive in the
        /// order they were pushed.
        /// </summary>
        public virtual void Pop(int ms, ICollection<T> to, object sync)
        {
            if (!qsem.WaitOne(ms, false))
                return;

            lock (qsem)
            {
                if (array != null)
                {
                    T r;
                    if (size == 1)
                    {
                        r = array[head++];
                        if (head == array.Length)
                            head = 0;
                        size--;
                        if (sync != null)
                            lock (sync) to.Add(r);
                        else
                            to.Add(r);
                        return;
                    }
                    else
                    {
                        if (sync != null)
                            lock (sync) do
                            {
                                to.Add(array[head++]);
                                if (head == array.Length)
                                    head = 0;
                                if ((--size) == 0)
                                    break;
                                if (!qsem.WaitOne(0, false))
                                    break;
                            } while (true);
                        else do
                        {
                            to.Add(array[head++]);
                            if (head == array.Length)
                                head = 0;
                            if ((--size) == 0)
                                break;
                            if (!qsem.WaitOne(0, false))
                                break;
                        } while (true);
                        return;
                    }
                }
            }

            qsem.Release();
            throw new ObjectDisposedException(nameof(BlockingQueue));
        }

        /// <summary>
        /// Acts only on explicit Dispose; a finalizer call leaves the queue as it is.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases one count so a blocked Pop wakes, finds array null, passes the count on to
            // the next waiter and throws ObjectDisposedException.
            if (disposing)
                lock (qsem)
                {
                    if (array != null)
                    {
                        array = null;
                        qsem.Release();
                    }
                }
        }
    }
}
