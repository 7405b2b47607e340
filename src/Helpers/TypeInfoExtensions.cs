using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SongTextBook.Helpers
{
    public static class TypeInfoExtensions
    {
        /// <summary>
        /// The properties declared on the type and on each of its base types.
        /// </summary>
        public static IEnumerable<PropertyInfo> GetAllProperties(this TypeInfo typeInfo)
        {
            var properties = new List<PropertyInfo>();
            for (var type = typeInfo; type != null; type = type.BaseType?.GetTypeInfo())
                properties.AddRange(type.DeclaredProperties);
            return properties.GroupBy(p => p.Name).Select(g => g.First());
        }
    }
}
