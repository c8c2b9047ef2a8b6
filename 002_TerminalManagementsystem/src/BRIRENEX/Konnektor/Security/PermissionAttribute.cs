using System;

namespace BRIRENEX.Konnektor.Security
{
    /// <summary>
    /// Kennzeichnet die Berechtigung ("Read", "Create", "Change", "Delete" oder "All"), die eine Aktion verlangt.
    /// Geprüft wird sie im OnActionExecutionAsync des Controllers.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class PermissionAttribute : Attribute
    {
        public string Right { get; }

        public PermissionAttribute(string right)
        {
            Right = right;
        }
    }
}
