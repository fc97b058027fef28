/*
 * Kinds of importable document, with None as the unset default.
 */
namespace Script.Tools.Import
{
    public enum DocumentType
    {
        None,
        Pdf,
        Image,
        Video,
        Sound
    }
}
