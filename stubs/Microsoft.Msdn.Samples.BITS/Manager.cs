// Stand-in for the BITS wrapper library and the BITS service, which these machines do not have:
// one queue of download jobs for the process, shared by every Manager.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Msdn.Samples.BITS
{
    public class Manager
    {
        internal static readonly object Sync = new object();
        internal static readonly List<Job> Queue = new List<Job>();

        /// <summary>
        /// The jobs not yet completed or cancelled, oldest first.
        /// </summary>
        public JobCollection GetListofJobs()
        {
            lock (Sync)
            {
                return new JobCollection(new List<Job>(Queue));
            }
        }

        public Job GetJob(Guid id)
        {
            lock (Sync)
            {
                Job job = Queue.Find(j => j.ID == id);
                if (job == null)
                {
                    throw new BitsException("The job " + id + " is not in the queue.");
                }
                return job;
            }
        }

        /// <summary>
        /// A new job, Suspended and without files.
        /// </summary>
        public Job CreateJob(string displayName)
        {
            Job job = new Job(displayName);
            lock (Sync)
            {
                Queue.Add(job);
            }
            return job;
        }
    }

    public class JobCollection : IEnumerable<Job>
    {
        private readonly List<Job> jobs;

        internal JobCollection(List<Job> jobs)
        {
            this.jobs = jobs;
        }

        public int Count
        {
            get { return jobs.Count; }
        }

        public Job this[int index]
        {
            get { return jobs[index]; }
        }

        public IEnumerator<Job> GetEnumerator()
        {
            return jobs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class BitsException : Exception
    {
        public BitsException(string message)
            : base(message)
        {
        }
    }
}
