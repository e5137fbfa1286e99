namespace Privobex.Serialization;

/// <summary>
/// An object that supplies and restores the properties <see cref="SlimBinaryFormatter"/> writes.
/// </summary>
public interface ISlimSerializablePropertyContainer
{
    IEnumerable<SlimSerializedProperty> GetProperties();
    void SetProperties(IEnumerable<SlimSerializedProperty> properties);
}
