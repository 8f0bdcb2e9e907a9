/*
 * Declares a sound stage: a settable input object plus read-only output, channel count, sample
 * rate and Interations.
 */
namespace CallAccountingSystem
{
    /// <summary>
    /// sound object
    /// </summary>
    interface ISoundObj
    {
        SoundObj Input { get; set; }

        float Output { get; }

        ushort NumChannels { get; }

        uint SampleRate { get; }

        int Interations { get; }
    }
}
