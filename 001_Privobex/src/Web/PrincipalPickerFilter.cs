namespace Privobex.Web;

/// <summary>
/// Kinds of principal a principal picker offers.
/// </summary>
public enum PrincipalPickerFilter
{
    Any,
    User,
    Group
}
