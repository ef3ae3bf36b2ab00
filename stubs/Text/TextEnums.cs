// Stand-in for outside code: enums of the vendor's text engine that the imaging files name.
namespace GrapeCity.Documents.Text
{
    /// <summary>The direction in which the lines of a <see cref="TextLayout"/> flow.</summary>
    public enum FlowDirection
    {
        LeftToRight,
        RightToLeft,
    }

    /// <summary>How text that does not fit is trimmed (the stand-in trims nothing).</summary>
    public enum TrimmingGranularity
    {
        None,
    }

    /// <summary>The leader that fills the space of a tab.</summary>
    public enum TabStopLeader
    {
        None,
        Dot,
        Hyphen,
        Underscore,
    }
}
