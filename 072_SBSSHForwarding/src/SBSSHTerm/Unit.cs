namespace SBSSHTerm{
public class Unit{
    public static void SBSSHTerm(){
    }
    /// <summary>
    /// OPCODE_FIRST and OPCODE_LAST bound the defined codes to 1..93, so a table indexed by code
    /// needs 93 slots after subtracting OPCODE_FIRST. The range has gaps (19..29, 42..49, 63..69,
    /// 76..89), so a code inside the bounds is not always a defined option.
    /// </summary>
    public const short OPCODE_FIRST = 1;
    public const short OPCODE_VINTR = 1;   // Interrupt character; 255 if none. Similarly for the other characters.  Not all of these characters are supported on all systems. 
    public const short OPCODE_VQUIT = 2;   // The quit character (sends SIGQUIT signal on POSIX systems). 
    public const short OPCODE_VERASE = 3;   // Erase the character to left of the cursor. 
    public const short OPCODE_VKILL = 4;   // Kill the current input line. 
    public const short OPCODE_VEOF = 5;   // End-of-file character (sends EOF from the terminal). 
    public const short OPCODE_VEOL = 6;   // End-of-line character in addition to carriage return and/or line feed. 
    public const short OPCODE_VEOL2 = 7;   // Additional end-of-line character. 
    public const short OPCODE_VSTART = 8;   // Continues paused output (normally control-Q). 
    public const short OPCODE_VSTOP = 9;   // Pauses output (normally control-S). 
    public const short OPCODE_VSUSP = 10;
    public const short OPCODE_VDSUSP = 11;
    public const short OPCODE_VREPRINT = 12; // Reprints the current input line. 
    public const short OPCODE_VWERASE = 13; // Erases a word left of cursor. 
    public const short OPCODE_VLNEXT = 14; // Enter the next character typed literally, even if it is a special character 
    public const short OPCODE_VFLUSH = 15; // Character to flush output. 
    public const short OPCODE_VSWTCH = 16;
    public const short OPCODE_VSTATUS = 17;
    public const short OPCODE_VDISCARD = 18;
    /// <summary>
    /// Codes from 30 on are flags, and from this point the parameter is 0 or 1 rather than a
    /// character value.
    /// </summary>
    public const short OPCODE_IGNPAR = 30; // The ignore parity flag.  The parameter SHOULD be 0 if this flag is FALSE, and 1 if it is TRUE. 
    public const short OPCODE_PARMRK = 31; // Mark parity and framing errors. 
    public const short OPCODE_INPCK = 32; // Enable checking of parity errors. 
    public const short OPCODE_ISTRIP = 33; // Strip 8th bit off characters. 
    public const short OPCODE_INLCR = 34; // Map NL into CR on input. 
    public const short OPCODE_IGNCR = 35; // Ignore CR on input. 
    public const short OPCODE_CRNL = 36; // Map CR to NL on input. 
    public const short OPCODE_IUCLC = 37; // Translate uppercase characters to lowercase. 
    public const short OPCODE_IXON = 38; // Enable output flow control. 
    public const short OPCODE_IXANY = 39; // Any char will restart after stop. 
    public const short OPCODE_IXOFF = 40; // Enable input flow control. 
    public const short OPCODE_IMAXBEL = 41; // Ring bell on input queue full. 
    public const short OPCODE_ISIG = 50; // Enable signals INTR, QUIT, [D]SUSP. 
    public const short OPCODE_ICANON = 51; // Canonicalize input lines. 
    public const short OPCODE_XCASE = 52; // Enable input and output of uppercase characters by preceding their lowercase equivalents with "\". 
    public const short OPCODE_ECHO = 53; // Enable echoing. 
    public const short OPCODE_ECHOE = 54; // Visually erase chars. 
    public const short OPCODE_ECHOK = 55; // Kill character discards current line. 
    public const short OPCODE_ECHONL = 56; // Echo NL even if ECHO is off. 
    public const short OPCODE_NOFLSH = 57; // Don't flush after interrupt. 
    public const short OPCODE_TOSTOP = 58; // Stop background jobs from output. 
    public const short OPCODE_IEXTEN = 59; // Enable extensions. 
    public const short OPCODE_ECHOCTL = 60; // Echo control characters as ^(Char). 
    public const short OPCODE_ECHOKE = 61; // Visual erase for line kill. 
    public const short OPCODE_PENDIN = 62; // Retype pending input. 
    public const short OPCODE_OPOST = 70; // Enable output processing. 
    public const short OPCODE_OLCUC = 71; // Convert lowercase to uppercase. 
    public const short OPCODE_ONLCR = 72; // Map NL to CR-NL. 
    public const short OPCODE_OCRNL = 73; // Translate carriage return to newline (output). 
    public const short OPCODE_ONOCR = 74; // Translate newline to carriage return-newline (output). 
    public const short OPCODE_ONLRET = 75; // Newline performs a carriage return (output). 
    /// <summary>
    /// CS7 and CS8 are separate codes rather than one size value, so each is sent as its own 0 or 1
    /// flag.
    /// </summary>
    public const short OPCODE_CS7 = 90; // 7 bit mode. 
    public const short OPCODE_CS8 = 91; // 8 bit mode. 
    public const short OPCODE_PARENB = 92; // Parity enable. 
    public const short OPCODE_PARODD = 93; // Odd parity, else even. 
    /// <summary>
    /// Must equal the highest code above; adding a code past 93 means raising this too, or range
    /// checks will drop it.
    /// </summary>
    public const short OPCODE_LAST = 93;
    /// <summary>
    /// Equals short.MinValue, so it can never collide with a defined code, all of which are
    /// positive.
    /// </summary>
    public const short OPCODE_NOT_SPECIFIED = -32768;
/// <summary>
/// Filled in outside this file, so it stays null until then; each entry is one byte, enough for
/// every code from 1 to 93.
/// </summary>
internal static byte[] LEGAL_OPCODES;
    /// <summary>
    /// The constant is a lookup key for the message text, not the text shown to the user.
    /// </summary>
    [SecureBlackbox.System.TResourceKeyStringAttribute]
    public const string SInvalidOpcode = "SBSSHTerm:SInvalidOpcode";
}
}
