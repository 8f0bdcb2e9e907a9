using System.Threading;

namespace CallAccountingSystem
{

    /// <summary>
    /// Runs a callback on a dedicated background thread every Interval milliseconds until Stop is
    /// called. The first tick comes only after one full interval.
    /// </summary>
    class Timer
    {
        private Log objLog = new Log(ConstantValue.INIPath);

        //Timer thread
        private Thread _timerThread;

        //set true to stop timer thread
        private bool _bStop;

        //set Timer interval. Its value represents the duration between one fire and next fire
        public int Interval;

        //define a delegate for timer
        public delegate void Tick();

        //event of timer
        public Tick OnTimerTick;


        //run timer
        public void Run()
        {
            //Timer loop
            while (!_bStop)
            {
                //Blocking Call to Thread
                Thread.Sleep(Interval);

                //set event when interval is reached
                OnTimerTick();
            }
        }

        //Start Timer
        public Thread Start()
        {
            // Reset before the thread starts so a timer that was stopped can be started again.
            _bStop = false;
            try
            {
                //create and start thread
                _timerThread = new Thread(new ThreadStart(Run));
                // A background thread does not keep the process alive, so the service can exit
                // even if the loop is still sleeping.
                _timerThread.IsBackground = true;
                _timerThread.Start();
            }
            catch (System.ArgumentException e)
            {
                objLog.Error(e.Source, e.StackTrace, e.Message);
            }
            catch (ThreadStateException e)
            {
                objLog.Error(e.Source, e.StackTrace, e.Message);
            }
            catch (System.InvalidOperationException e)
            {
                objLog.Error(e.Source, e.StackTrace, e.Message);
            }

            // Returns null if the thread could not be created on the first call, so callers must
            // check before using it.
            return _timerThread;
        }

        //stop  and cancel timer
        public void Stop()
        {
            //Force timer loop to terminate on next cycle
            _bStop = true;

            //check if timerthread exist
            if (_timerThread != null)
            {
                // Join waits at most one second. Abort then ends a thread still inside Sleep or a
                // long OnTimerTick.
                try
                {
                    //Allow the thread to be finish normally, notify thread to terminate.
                    _timerThread.Join(1000);

                    //Terminate the thread by calling Abort method, force thread to terminate otherwise call to join would block
                    _timerThread.Abort();
                }
                catch (ThreadStateException e)
                {
                    //if thread is not started, so the thread is stopped
                    objLog.Error(e.Source, e.StackTrace, e.Message);
                }
            }
        }
    }
}
