// Stand-in for the licence library: the kinds of licence.
namespace Eltador.License;

public enum LicenseType
{
    None,
    Node,
    Floating,
    Trial,
    Volume,
    Promotional,
}
