using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace TerminalManagementsystem.Data;

public static class AttributeGetter
{
    /// <summary>
    /// Anzeigename einer Eigenschaft laut <see cref="DisplayAttribute"/>, sonst ihr Name.
    /// </summary>
    public static string? DisplayName<T>(string propertyName)
    {
        // The property must exist on T; an unknown name throws here. A DisplayAttribute without a
        // Name yields null.
        MemberInfo? property = typeof(T).GetProperty(propertyName);
        if (property!.GetCustomAttribute<DisplayAttribute>() != null) {
            return property!.GetCustomAttribute<DisplayAttribute>()?.Name;
        }
        return propertyName;
    }
}
