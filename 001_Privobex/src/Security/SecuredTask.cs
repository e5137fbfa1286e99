namespace Privobex.Security;

/// <summary>
/// A task that requires a privilege, such as one of the product's secured task enumerations.
/// </summary>
public class SecuredTask(int id, string name)
{
    public int Id { get; } = id;
    public string Name { get; } = name;

    public override string ToString() => this.Name;
}
