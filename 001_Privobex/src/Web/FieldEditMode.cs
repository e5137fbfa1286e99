/*
 * Lists a field's edit modes: single-line or multiline text, password, or a server file or
 * directory path.
 */
namespace Privobex.Web;

public enum FieldEditMode
{
    Singleline,
    Multiline,
    Password,
    ServerFilePath,
    ServerDirectoryPath
}
