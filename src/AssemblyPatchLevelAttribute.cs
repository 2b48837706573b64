using System;
using System.Runtime.InteropServices;

/// <summary>
/// Patch level of the assembly.
/// </summary>
[ComVisible(true)]
[AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
public sealed class AssemblyPatchLevelAttribute : Attribute
{
    /// <summary>
    /// Default constructor
    /// </summary>
    /// <param name="patchLevel">Patch level</param>
    public AssemblyPatchLevelAttribute(string patchLevel)
    {
        // The value is stored as given with no parsing or check, so any text, including null or
        // empty, reads back unchanged.
        PatchLevel = patchLevel;
    }

    /// <summary>
    /// Patch level of the assembly.
    /// </summary>
    public string PatchLevel { get; }
}
