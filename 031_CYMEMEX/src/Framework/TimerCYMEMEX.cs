/*
 * Runs one shared one-second repeating timer that counts ticks and passes each tick to subscribers
 * of a static event. Each new instance restarts the timer and resets the count, and FinTimer stops
 * it.
 */
using System;
using System.Timers;

namespace CYMEMEX.Framework
{
    public class TimerCYMEMEX
    {
        /// <summary>
        /// The timer is static, so each new instance replaces it after stopping and disposing
        /// the earlier one.
        /// </summary>
        static Timer _timer;

        /// <summary>
        /// Reset to 0 by each constructor and raised by one on every Elapsed.
        /// </summary>
        private static int _nticks;


        public TimerCYMEMEX()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Dispose();
            }
            // With a 1000 ms interval and AutoReset true, Elapsed fires once a second until the
            // timer is stopped.
            _timer = new System.Timers.Timer(1000);
            _timer.AutoReset = true;
            _timer.Elapsed += new ElapsedEventHandler(TimerTick); 

            _timer.Start();

            _nticks = 0;
        }
        public void FinTimer()
        {
            _timer.Stop();
            _timer.Dispose();
        }
        //------------------------------------------------

        public delegate void UserTimerTick(Object obj, EventArgs ea);

        /// <summary>
        /// The event is static, so handlers stay subscribed across new instances and receive ticks
        /// from whichever timer is current.
        /// </summary>
        public static event UserTimerTick fUserTimerTick;
        //------------------------------------------------
        private void TimerTick(Object obj, EventArgs ea)
        {
            _nticks++;
            // This is null when nothing has subscribed, so the check skips the call.
            if (fUserTimerTick != null)
                fUserTimerTick(obj, ea);
        }


    }
}
