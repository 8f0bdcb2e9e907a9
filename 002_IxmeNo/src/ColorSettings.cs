/*
 * Holds three colors for the peak, off-peak and economy properties: red, blue and green by
 * default. Each property reads or writes its backing field directly, with no checks.
 */
using System.Drawing;

namespace IxmeNo
{
    public class ColorSettings
    {
        public ColorSettings()
        {
            peak = Color.Red;
            off_peak = Color.Blue;
            economy = Color.Green;
        }

        private Color peak;
        public Color Peak
        {
            get { return peak; }
            set { peak = value; }
        }

        private Color off_peak;
        public Color Off_Peak
        {
            get { return off_peak; }
            set { off_peak = value; }
        }

        private Color economy;
        public Color Economy
        {
            get { return economy; }
            set { economy = value; }
        }
    }
}
