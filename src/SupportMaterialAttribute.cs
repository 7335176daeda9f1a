/*
 * Tags a field with a material name; a field may carry several.
 */
using System;

[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class SupportMaterialAttribute : Attribute
{
    public SupportMaterialAttribute(string m) {
        this.Material = m;
    }

    public string Material { get; private set; }
}
