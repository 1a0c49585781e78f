/// <summary>
/// Declares a sealed type with no fields, members or base class.
/// </summary>
public sealed class EnPassantCaptureMove
{
}
