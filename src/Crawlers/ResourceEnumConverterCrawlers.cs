using System;
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers
{
    /// <summary>
    /// Shows an enum value as the resource string named "{EnumType}_{Value}", or as its name when
    /// the resources have no such string.
    /// </summary>
    public class ResourceEnumConverterCrawlers : EnumConverter
    {
        private readonly ResourceManager _resourceManager;

        public ResourceEnumConverterCrawlers(Type type, ResourceManager resourceManager)
            : base(type)
        {
            _resourceManager = resourceManager;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Enum)
            {
                var text = _resourceManager.GetString($"{value.GetType().Name}_{value}", culture);
                if (text != null)
                {
                    return text;
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Converts through the TypeConverter that the enum type names.
        /// </summary>
        public static string ConvertToString(Enum value)
        {
            return TypeDescriptor.GetConverter(value.GetType()).ConvertToString(value);
        }
    }
}
