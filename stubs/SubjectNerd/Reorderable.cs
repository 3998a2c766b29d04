// Stand-in for SubjectNerd's Reorderable inspector attribute (SubjectNerd.Utilities): a marker only.
using System;

namespace SubjectNerd.Utilities
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ReorderableAttribute : Attribute
    {
    }
}
