/*
 * Keeps jobs in a list used first-in first-out: EnqueueJob appends, DequeueJob takes index 0, and
 * Remove drops a job from any position. Each change raises QueueChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace RenriNex.FtpBox.Objects {
    // The waiting jobs in order; QueueChanged is raised after every change.
    public class JobQueue : IEnumerable<JobItem> {

        List<JobItem> jobs = new List<JobItem>();

        public event EventHandler QueueChanged;

        public int Length {
            get { return jobs.Count; }
        }

        public void EnqueueJob(JobItem job) {
            jobs.Add(job);
            OnQueueChanged();
        }

        /// <summary>
        /// Reads without removing; like DequeueJob it throws ArgumentOutOfRangeException on an
        /// empty queue, so check Length first.
        /// </summary>
        public JobItem Peek() {
            return jobs[0];
        }

        public JobItem DequeueJob() {
            JobItem job = jobs[0];
            jobs.RemoveAt(0);
            OnQueueChanged();
            return job;
        }

        public void Remove(JobItem job) {
            // A job that is unknown or already removed changes nothing and raises no event.
            if (jobs.Remove(job)) {
                OnQueueChanged();
            }
        }

        public IEnumerator<JobItem> GetEnumerator() {
            return jobs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        void OnQueueChanged() {
            QueueChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
