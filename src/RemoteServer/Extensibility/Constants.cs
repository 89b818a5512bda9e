/*
 * Numeric and string codes for the fields of rControl, rLayout and rTheme. They are kept as static
 * classes of constants rather than enums, so they drop straight into the nullable sbyte and string
 * fields of the packet classes. Since those fields hold the bare number, each value must stay
 * unique within its group and fit an sbyte (-128..127).
 */
namespace RemoteServer.Extensibility
{
    /// <summary>
    /// Control types. The numbers are those the remotes write raw (Label 4, Button 12, Grid 20, Row 21).
    /// </summary>
    public static class rControlType
    {
        /// <summary>
        /// Listed out of numeric order, but every number from 0 to 21 is taken exactly once, so a
        /// new type needs 22 or above.
        /// </summary>
        public const sbyte Custom = 0;
        public const sbyte Space = 1;
        public const sbyte ListItem = 2;
        public const sbyte Label = 4;
        public const sbyte Toggle = 5;
        public const sbyte Slider = 6;
        public const sbyte TextBox = 7;
        public const sbyte List = 8;
        public const sbyte Text = 9;
        public const sbyte Touch = 10;
        public const sbyte Tabs = 11;
        public const sbyte Button = 12;
        public const sbyte Column = 13;
        public const sbyte Tab = 14;
        public const sbyte Radio = 15;
        public const sbyte Popup = 16;
        public const sbyte NegOrPosButton = 17;
        public const sbyte Grid = 20;
        public const sbyte Row = 21;
        public const sbyte Status = 18;
        /// <summary>
        /// An image that is replaced as it changes (Spotify Advanced's cover art).
        /// </summary>
        public const sbyte Switch = 3;
        public const sbyte Alert = 19;
    }

    /// <summary>
    /// The sign of a button that confirms or cancels.
    /// </summary>
    public static class rSign
    {
        public const sbyte Negative = 0;
        public const sbyte Positive = 1;
    }

    /// <summary>
    /// Text alignment, as gravity flags (Center 17, as the remotes write raw).
    /// </summary>
    public static class rTextAlign
    {
        public const sbyte Left = 3;
        public const sbyte Right = 5;
        public const sbyte Center = 17;
    }

    public static class rScroll
    {
        /// <summary>
        /// Both (3) is Vertical (1) and Horizontal (2) ORed together.
        /// </summary>
        public const sbyte None = 0;
        public const sbyte Vertical = 1;
        public const sbyte Horizontal = 2;
        public const sbyte Both = 3;
    }

    public static class rOrientation
    {
        public const sbyte Portrait = 0;
        public const sbyte Landscape = 1;
    }

    public static class rVisiblity
    {
        /// <summary>
        /// Visible is 0, so an sbyte left at its default value reads as Visible.
        /// </summary>
        public const sbyte Visible = 0;
        public const sbyte Invisible = 1;
        public const sbyte Gone = 2;
    }

    /// <summary>
    /// Icons. The numbers are those the remotes write raw (Next 7, VolumeUp 12, PlayPause 30, ...).
    /// </summary>
    public static class rIcon
    {
        /// <summary>
        /// The numbers are out of order and leave gaps. Forward 11, Home 15, Backspace 16 and the
        /// DPad values 18, 24, 27 and 28 fill holes between the others. Check the whole list before
        /// choosing a new number, as a repeat would make two icons indistinguishable. The highest
        /// value, 80, is well below the sbyte limit of 127.
        /// </summary>
        public const sbyte Play = 1;
        public const sbyte Pause = 2;
        public const sbyte Back = 3;
        public const sbyte Apps = 4;
        public const sbyte Record = 5;
        public const sbyte Stop = 6;
        public const sbyte Next = 7;
        public const sbyte Previous = 8;
        public const sbyte FastForward = 9;
        public const sbyte Rewind = 10;
        public const sbyte VolumeUp = 12;
        public const sbyte VolumeDown = 13;
        public const sbyte VolumeMute = 14;
        public const sbyte Fullscreen = 17;
        public const sbyte Left = 19;
        public const sbyte Right = 20;
        public const sbyte Select = 21;
        public const sbyte Guide = 23;
        public const sbyte ChannelPrevious = 25;
        public const sbyte ChannelNext = 26;
        public const sbyte Up = 22;
        public const sbyte PlayPause = 30;
        public const sbyte Search = 43;
        public const sbyte ThumbsUp = 46;
        public const sbyte ThumbsDown = 47;
        public const sbyte Down = 59;
        public const sbyte Repeat = 62;
        public const sbyte Shuffle = 63;
        public const sbyte Forward = 11;
        public const sbyte Home = 15;
        public const sbyte Refresh = 65;
        public const sbyte ZoomIn = 67;
        public const sbyte ZoomOut = 68;
        public const sbyte ZoomNormal = 69;
        public const sbyte NewTab = 70;
        public const sbyte CloseTab = 71;
        public const sbyte NextTab = 72;
        public const sbyte PreviousTab = 73;
        public const sbyte WebAddress = 74;
        public const sbyte Backspace = 16;
        public const sbyte DPad_Up = 18;
        public const sbyte DPad_Down = 24;
        public const sbyte DPad_Left = 27;
        public const sbyte DPad_Right = 28;
        public const sbyte Details = 29;
        public const sbyte Folder = 75;
        public const sbyte FolderUp = 76;
        public const sbyte File = 77;
        public const sbyte Disk = 78;
        public const sbyte Heart = 79;
        public const sbyte Location = 80;
    }

    /// <summary>
    /// Colours, by the names the remotes write raw ("green", "red", ...).
    /// </summary>
    public static class rColor
    {
        public const string soft = "soft";
        public const string green = "green";
        public const string red = "red";
        public const string orange = "orange";
        public const string blue = "blue";
        public const string yellow = "yellow";
    }
}
