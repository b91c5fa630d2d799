/*
 * Runs one background thread that, on each pass, advances registered tasks and calls timerTaskTick
 * on each task whose own period has elapsed, up to its tick count. getInstance creates the shared
 * instance and starts its loop on first use. Callers add and remove tasks under a lock on the task
 * list, while run ticks a snapshot of that list and then drops tasks whose counter reached 0. Time
 * is counted in passes: each pass adds the timer delay to every step, not the time that really
 * elapsed.
 */
using System;
using System.Threading;
using System.Collections;

namespace com.renvavo.infra.lntimer
{
    internal class LNTimer : IDisposable
    {
        private const int DEFAULT_DELAY = 100;
        private const int DEFAULT_TIMER_TASK_LENGTH = 2;
        /// <summary>
        /// Length of one pass in milliseconds, 100 by default. Each pass adds this value to every
        /// task's step, so changing it changes how fast all tasks advance.
        /// </summary>
        private int delay;

        private Thread animationThread = null;
        private static LNTimer instance = null;

        private bool stillAlive;
        private ArrayList tasks;
        private int length = 0;

        // Using this pattern to avoid calling Dispose multiple times.
        private bool disposed = false;

        private LNTimer()
        {
            delay = DEFAULT_DELAY;
            tasks = new ArrayList();
            length = 0;
        }

        /// <summary>
        /// The first call creates the instance and starts its thread; later calls return that same
        /// instance.
        /// </summary>
        public static LNTimer getInstance()
        {
            if (instance == null)
            {
                instance = new LNTimer();
                instance.start();
            }
            return instance;
        }

        public void setTimerDelay(int delay)
        {
            this.delay = delay;
        }

        /**
         * Starts the timer loop
         */
        public void start()
        {
            // If a thread already exists, only the flag is set. After stop has cleared the
            // reference, a new thread is created.
            stillAlive = true;
            if (animationThread == null)
            {
                ThreadStart animationFunction = new ThreadStart(run);
                animationThread = new Thread(animationFunction);
                // As a background thread it does not keep the process alive on exit.
                animationThread.Priority = ThreadPriority.Lowest;
                animationThread.IsBackground = true;
                try
                {
                    animationThread.Start();
                }
                catch (Exception)
                {
                }
            }
        }

        /**
         * Shutdown the timer loop
         */
        public void stop()
        {
            // The loop sees the cleared flag only after its current pass and sleep, so a tick may
            // still run after stop returns.
            stillAlive = false;
            animationThread = null;
        }

        /**
         * Runs the timer loop
         */
        public void run()
        {
            long startTime = 0;
            int fixedDelay = 0;

            while (stillAlive)
            {
                try
                {
                    DateTime dt = System.DateTime.Now;
                    startTime = dt.Ticks / 10000;
                    // The ticks run on a copy, so other threads may add or remove tasks meanwhile
                    // and a tick may wait on such a thread.
                    ArrayList pass;
                    lock (tasks.SyncRoot)
                    {
                        pass = (ArrayList)tasks.Clone();
                    }
                    for (int i = 0; i < pass.Count; i++)
                    {
                        if (pass[i] != null)
                        {
                            ((LNTimerTaskWrapper)pass[i]).step += delay;
                            // Example with timer delay 100 and task delay 250: step goes 100, 200,
                            // 300 (tick, then 50), 150, 250 (tick, then 0), so ticks fall on
                            // passes 3 and 5. A count of 0 stops ticking. A negative count moves
                            // further from 0, so that task keeps ticking until it is removed.
                            if (((LNTimerTaskWrapper)pass[i]).step >= ((LNTimerTaskWrapper)pass[i]).delay &&
                                ((LNTimerTaskWrapper)pass[i]).tickCounter != 0)
                            {
                                ((LNTimerTaskWrapper)pass[i]).step -= ((LNTimerTaskWrapper)pass[i]).delay;
                                ((LNTimerTaskWrapper)pass[i]).tickCounter--;
                                if (((LNTimerTaskWrapper)pass[i]).task != null)
                                {
                                    // A failing task loses only its own tick.
                                    try
                                    {
                                        ((LNTimerTaskWrapper)pass[i]).task.timerTaskTick();
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                        }
                    }
                    
                    // Pruning runs on the live list under the lock, not on the snapshot, so tasks
                    // added during the pass stay.
                    lock (tasks.SyncRoot)
                    {
                        for (int i = 0; i < tasks.Count; i++)
                        {
                            if (tasks[i] != null)
                            {
                                if (((LNTimerTaskWrapper)tasks[i]).tickCounter == 0)
                                {
                                    removeTask(i);
                                }
                            }
                        }
                    }
                    
                    // DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds. A 30 ms
                    // pass with delay 100 sleeps 70 ms; a pass longer than the delay sleeps 0.
                    startTime = System.DateTime.Now.Ticks / 10000 - startTime;
                    fixedDelay = delay - (int)startTime;
                    if (fixedDelay < 0) fixedDelay = 0;
                    Thread.Sleep(fixedDelay);
                }
                catch (System.IO.IOException)
                {
                    Thread.CurrentThread.Abort();
                }
                catch (System.ObjectDisposedException)
                {
                    // Clearing the reference lets a later start create a new thread; the loop
                    // keeps going while stillAlive stays true.
                    if (animationThread != null)
                    {
                        animationThread = null;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public void Dispose()
        {
            // Call the private Dispose(bool) helper and indicate 
            // that we are explicitly disposing
            this.Dispose(true);
        }

        public void Close()
        {
            // Call the private Dispose(bool) helper and indicate 
            // that we are explicitly disposing
            this.Dispose(true);
        }

        /// <summary>
        /// Only the first call with disposing true stops the loop and marks the timer disposed.
        /// Later calls, and calls with false, do nothing.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            // Have we been disposed?
            if (!disposed)
            {
                // If disposing equals true, dispose of all managed 
                // and unmanaged resources.
                if (disposing)
                {
                    // Dispose of managed resources.
                    stop();
                    disposed = true;
                }
            }
        }

        public String toString()
        {
            return "LnTimer";
        }

        /// <summary>
        /// Entries become null rather than being removed, so the list keeps its length. run and
        /// findTask skip null entries, and the pruning step never removes them.
        /// </summary>
        public void cleanTasks()
        {
            lock (tasks.SyncRoot)
            {
                for (int i = 0; i < tasks.Count; i++)
                    tasks[i] = null;
            }
        }

        /// <summary>
        /// There is no duplicate check: a task added twice ticks once per registration.
        /// </summary>
        public void addTask(LNTimerTask task, int delay, int tickCounter)
        {
            lock (tasks.SyncRoot)
            {
                tasks.Add(new LNTimerTaskWrapper(task, delay, tickCounter));
            }
        }

        /// <summary>
        /// addTask takes the same lock again, which Monitor allows on one thread. The lookup and
        /// the add share one lock, so two callers cannot both add the same task here.
        /// </summary>
        public void addTaskAndVerify(LNTimerTask task, int delay, int tickCounter)
        {
            lock (tasks.SyncRoot)
            {
                int index = findTask(task);
                if (index < 0) {
                    addTask(task, delay, tickCounter);
                }
            }
        }

        /// <summary>
        /// Removes the first registration of the task. An unknown task gives -1, which the index
        /// overload ignores.
        /// </summary>
        public void removeTask(LNTimerTask task)
        {
            lock (tasks.SyncRoot)
            {
                int taskIndex = findTask(task);
                removeTask(taskIndex);
            }
        }

        public void removeTaskAndVerify(LNTimerTask task)
        {
            lock (tasks.SyncRoot)
            {
                int taskIndex = findTask(task);
                if (taskIndex > -1)
                {
                    removeTask(taskIndex);
                }
            }
        }

        private void removeTask(int taskIndex)
        {
            if (taskIndex >= 0 && taskIndex < tasks.Count)
            {
                tasks.RemoveAt(taskIndex);
            }
        }

        /// <summary>
        /// Matches by reference to the task object; callers hold the lock on tasks.
        /// </summary>
        private int findTask(LNTimerTask task)
        {
            for (int i = 0; i < tasks.Count; i++)
            {
                if ((tasks[i] != null) && (((LNTimerTaskWrapper)tasks[i]).equals(task)))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Bookkeeping for one task: delay is its period in milliseconds, step the time accumulated
        /// since its last tick, and tickCounter the ticks still allowed.
        /// </summary>
        public class LNTimerTaskWrapper
        {
            public LNTimerTask task;
            public int delay;
            public long step;
            public long total;
            public int tickCounter;

            public LNTimerTaskWrapper(LNTimerTask task, int delay, int tickCounter)
            {
                this.task = task;
                this.delay = delay;
                this.step = 0;
                this.total = 0;
                this.tickCounter = tickCounter;
            }

            public bool equals(LNTimerTask timerTask)
            {
                if (this.task == timerTask) return true;
                return false;
            }

            public bool equals(LNTimerTaskWrapper timerTaskWrapper)
            {
                return this.equals(timerTaskWrapper.task);
            }
        }
    }
}
