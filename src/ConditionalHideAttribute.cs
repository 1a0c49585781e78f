using System;
using UnityEngine;

/// <summary>
/// Inspector-only marker on fields that are shown for reading; it changes nothing at run time.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class ConditionalHideAttribute : PropertyAttribute
{
    public bool HideInInspector;

    public ConditionalHideAttribute(bool hideInInspector)
    {
        HideInInspector = hideInInspector;
    }
}
