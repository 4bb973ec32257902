/*
 * Reports as 1 or 0 whether a thread counts as running.
 */
using System;
using System.Threading;

public class ThreadSync
{
    unsafe public sTelsalinInterfaces* _sdyalog;

    unsafe public ThreadMap* _map;

    public Thread _thread;

    /// <summary>
    /// Returns 0 only when ThreadState equals Stopped or Aborted exactly; any other value, combined
    /// flags included, gives 1.
    /// </summary>
    public int Running(Thread thread)
    {
        ThreadState state = thread.ThreadState;
        GC.KeepAlive(this);

        switch (state)
        {
            case ThreadState.Stopped:
            case ThreadState.Aborted:
                return 0;
        }
        return 1;
    }
}
