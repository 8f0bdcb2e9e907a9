/*
 * Base for ISoundControl implementations whose default processing does nothing and which always
 * report themselves as enabled.
 */
using System.Media;
using System.Timers;
using System.Windows.Forms;
using CallAccountingSystem.Event;

namespace CallAccountingSystem
{
    public abstract class SoundControl : ISoundControl
    {
        public SoundControl()
        {
        }


        public virtual void DoProcess()
        {
        }

        public virtual bool Enable
        {
            get { return true; }
        }
    }
}
