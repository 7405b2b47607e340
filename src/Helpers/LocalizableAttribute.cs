using System;

namespace SongTextBook.Helpers
{
    /// <summary>
    /// Marks a property that shows a translated text, so it is raised again when the language changes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public sealed class LocalizableAttribute : Attribute
    {
    }
}
