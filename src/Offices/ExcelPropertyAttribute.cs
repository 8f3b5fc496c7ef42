/*
 * Attribute that carries one PropertyName string, set by its constructor, and allows at most one
 * instance per property, field or parameter.
 */
using System;

namespace UtilTools.Offices
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public class ExcelPropertyAttribute : Attribute
    {
        public string PropertyName { get; set; }
        public ExcelPropertyAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }
    }
}
