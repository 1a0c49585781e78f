// Stand-in for Sirenix.OdinInspector: the [Button] inspector attribute, which does nothing at run time.
using System;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ButtonAttribute : Attribute { }
}
