/*
 * Wraps a System.Timers.Timer, counts its Elapsed events and raises Ticked with the running count.
 * Start and Stop pause and resume without clearing the count; only Reset zeroes it.
 */
using System;
using System.Timers; 

namespace MeetingRoomClientModel.Models
{
    public class TimerConstruct
    {
        public delegate void TickHandler(object sender, TickHandlerEventArgs e);

        public event TickHandler Ticked;

        int numTicks;
        System.Timers.Timer t;

        public TimerConstruct(int interval)
        {
            resetTicks();
            t = new System.Timers.Timer();
            t.Interval = interval;
            t.Elapsed += t_Elapsed;
        }

        void t_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The first tick after a reset reports 1. Elapsed fires on thread-pool threads, so
            // Ticked handlers run off the caller's thread.
            numTicks++;
            TickHandlerEventArgs args = new TickHandlerEventArgs();
            args.currentTicks = this.numTicks;
            // Copying the delegate to a local avoids calling null if the last handler unsubscribes
            // between the check and the call.
            TickHandler handler = Ticked;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void resetTicks()
        {
            this.numTicks = 0;
        }

        public void Start()
        {
            t.Start();
        }

        public void Stop()
        {
            t.Stop();
        }

        public void Reset(bool doStop = true)
        {
            // With doStop false the timer keeps running, and the count restarts from zero.
            if (doStop)
                t.Stop();
            resetTicks();
        }

        public class TickHandlerEventArgs : EventArgs
        {
            public int currentTicks { get; set; }


        }
    }
}
