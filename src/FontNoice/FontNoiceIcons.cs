/*
 * Gives names to a fixed set of one-character string constants so other code can refer to each
 * character by name instead of by its escape code.
 */
namespace FontNoice;

/// <summary>
/// All members are const, so their values are copied into calling assemblies at compile time, and
/// changing one means rebuilding those callers.
/// </summary>
public static class FontNoiceIcons
{
    public const string Shutdown = "\u0041";
    public const string TrashCan = "\u0042";
    public const string Save = "\u0043";
    public const string User = "\u0044";
    public const string Insertion = "\u0045";
    public const string Settings = "\u0046";
    public const string NewBulle = "\u0047";
    public const string Send = "\u0048";
    public const string NewPage = "\u0049";
    public const string Moon = "\u004a";
    public const string List = "\u004b";
    public const string Microphone = "\u004c";
    public const string History = "\u004d";
    public const string DictationBulle = "\u004e";
    public const string Disconnect = "\u004f";
    public const string Combo = "\u0050";
    public const string Search = "\u0051";
    public const string DrateVelBulle = "\u0052";
    public const string Rewind = "\u0053";
    public const string FastForward = "\u0054";
    public const string Play = "\u0055";
    public const string Stop = "\u0056";
    public const string Pause = "\u0057";
    public const string InstructionBulle = "\u0058";
    public const string Overwrite = "\u0059";
    public const string DrateVel = "\u005a";
}
