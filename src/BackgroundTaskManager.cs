/*
 * Keeps a lock-guarded, duplicate-free list of IBackgroundTask objects so that all of them can be
 * told to abort at once; after Dispose the list is gone and every call becomes a no-op.
 */
using System.Collections.Generic;
using Zalrotor.LogicAnalyzer.TpiNet;

using System;
using System.Linq;

class BackgroundTaskManager :IDisposable
{
    public BackgroundTaskManager()
    {
        m_aBackgroundTasks = new List<IBackgroundTask>();
    }

    public void Add(IBackgroundTask task)
    {
        if (m_aBackgroundTasks == null) return;
        lock (m_aBackgroundTasks)
        {
            // Checked again inside the lock because Dispose can null the field between the first
            // check and taking the lock.
            if (m_aBackgroundTasks == null) return;
            // Adding a task twice is ignored, so each task is aborted at most once per Abort call.
            if (m_aBackgroundTasks.Contains(task)) return;
            m_aBackgroundTasks.Add(task);
        }
    }

    public void Remove(IBackgroundTask task)
    {
        if (m_aBackgroundTasks == null) return;
        lock (m_aBackgroundTasks)
        {
            if (m_aBackgroundTasks == null) return;
            if (!m_aBackgroundTasks.Contains(task)) return;
            m_aBackgroundTasks.Remove(task);
        }
    }

    public void Abort()
    {
        if (m_aBackgroundTasks != null)
        {
            lock (m_aBackgroundTasks)
            {
                // Iterated under the lock, so Add and Remove from other threads wait until every
                // task has been asked to abort.
                foreach (IBackgroundTask task in m_aBackgroundTasks)
                {
                    task.Abort();
                }
            }
        }
    }

    private List<IBackgroundTask> m_aBackgroundTasks = null;

    #region IDisposable Members

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (m_aBackgroundTasks != null)
            {
                // Only forgets the tasks; it does not call Abort on them.
                m_aBackgroundTasks.Clear();
                m_aBackgroundTasks = null;
            }
        }
    }

    public void Dispose()
    {
        // Call our helper method.
        // Specifying true for the argument indicates that 
        // we want Dispose to free all resources.
        this.Dispose(true);

        // Now, because we have already freed everything
        // we need to, we want to keep the system from 
        // needlessly calling the finalizer.
        System.GC.SuppressFinalize(this);
    }

    #endregion
}
