namespace Privobex.Serialization;

/// <summary>
/// A named property value written by <see cref="SlimBinaryFormatter"/>.
/// </summary>
public readonly record struct SlimSerializedProperty(string Name, object? Value);
