using System;
using System.ComponentModel;


namespace Solvario
{

    /// <summary>
    /// Each bit marks one button style property taken from the parent scheme; the trailing comment
    /// names that property's value type.
    /// </summary>
    [Flags]
    public enum ButtonInherit : uint
    {
        None = 0x00000000,
        Render = 0x00000001,   // byte
        Font = 0x00000002,   // Font
        ForeColor = 0x00000004,   // Color
        BlurColor = 0x00000008,   // Color
        BlurAlpha = 0x00000010,   // byte
        FillColor = 0x00000020,   // color
        FillGradient = 0x00000040,   // flag
        FillSplit = 0x00000080,   // flag
        OuterRadius = 0x00000100,   // byte
        OuterSpace = 0x00000200,   // byte
        OuterColor = 0x00000400,   // color
        OuterBorder = 0x00000800,   // byte
        MiddleColor = 0x00001000,   // color
        MiddleBorder = 0x00002000,   // byte
        InnerColor = 0x00004000,   // color
        InnerBorder = 0x00008000,   // byte
        TextOffset = 0x00010000,   // byte
        LabelColor = 0x00020000,   // color
        HoverStyle = 0x00040000,   // flag
        PressStyle = 0x00080000,   // flag
        FocusStyle = 0x00100000,   // flag
        /// <summary>
        /// Bits reserved for properties added later; All also includes them.
        /// </summary>
        Future = 0xffe00000,
        All = 0xffffffff,
    };

    public enum ButtonRender : byte
    {
        System = 0,
        Theme,
        Clean,
        Custom,
        ClearType,
        Smooth,
    };

    /// <summary>
    /// "(restart)" marks properties whose change needs the progress drawing restarted;
    /// AnimationSpeed only needs the animation call again.
    /// </summary>
    [Flags]
    public enum ProgressInherit : uint
    {
        None = 0x00000000,
        Mode = 0x00000001,   // byte
        Render = 0x00000002,   // byte
        Font = 0x00000004,   // Font   (restart)
        Align = 0x00000008,   // align   (restart)
        PercentFormat = 0x00000010,   // string   (restart)
        FillColor = 0x00000020,   // color
        BarColor = 0x00000040,   // color
        ForeColor = 0x00000080,   // color   (restart)
        BarForeColor = 0x00000100,   // color
        BlurColor = 0x00000200,   // color   (restart)
        BlurAlpha = 0x00000400,   // byte   (restart)
        BarBlurColor = 0x00000800,   // color
        BarBlurAlpha = 0x00001000,   // byte
        OuterColor = 0x00002000,   // color
        OuterBorder = 0x00004000,   // byte
        InnerColor = 0x00008000,   // color
        InnerBorder = 0x00010000,   // byte
        InnerSpace = 0x00020000,   // byte
        BarBorder = 0x00040000,   // byte
        BlockSpace = 0x00080000,   // byte   (restart)
        BlockWidth = 0x00100000,   // byte   (restart)
        MarqueeLeave = 0x00200000,   // byte   (restart)
        MarqueeWidth = 0x00400000,   // byte   (restart)
        MarqueeRestart = 0x00800000,   // byte   (restart)
        AnimationSpeed = 0x01000000,   // byte   (restart, call animate only)
        OuterRadius = 0x02000000,   // byte
        BarRadius = 0x04000000,   // byte
        FillGradient = 0x08000000,   // flag   (restart)
        BarGradient = 0x10000000,   // flag
        FillSplit = 0x20000000,   // flag   (restart)
        BarSplit = 0x40000000,   // flag
        All = 0xffffffff,
    };

    /// <summary>
    /// Values are stored as bytes by declaration order, so do not reorder them.
    /// </summary>
    public enum ProgressMode : byte
    {
        Blocks,
        Continuous,
        Marquee,
        Label,
    }

    /// <summary>
    /// Same members as ButtonRender; keep the two in the same order if values are converted between
    /// them.
    /// </summary>
    public enum ProgressRender : byte
    {
        System,
        Theme,
        Clean,
        Custom,
        ClearType,
        Smooth,
    };
}
