namespace CallAccountingSystem
{
    /// <summary>
    /// Source object of the sound chain (ISoundObj.Input): the base that sound sources derive
    /// from. Nothing builds such a chain yet.
    /// </summary>
    public abstract class SoundObj
    {
    }
}

namespace CallAccountingSystem.Event
{
    // Namespace of the sound chain's events (SoundControl.cs uses it); it holds none yet.
}
